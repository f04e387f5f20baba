/*
 * Carries the outcome of a finished process to listeners: a message, a finish type, the exceptions
 * gathered and the actions offered at the end. Message and Type raise PropertyChanged on every
 * assignment, even when the value is unchanged. Exceptions and FinishActions raise nothing.
 * Exceptions starts as an empty list, while FinishActions starts null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.K3.Setup.Fx
{
    public class ProcessFinishEventArg : EventArgs, INotifyPropertyChanged
    {
        private string message;
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                RaisePropertyEvent("Message");
            }
        }

        private IList<Exception> exceptions;
        public IList<Exception> Exceptions
        {
            get
            {
                return exceptions;
            }
            set
            {
                exceptions = value;
            }
        }

        private IList<FinishInstallAction> finishActions;
        public IList<FinishInstallAction> FinishActions
        {
            get
            {
                return finishActions;
            }
            set
            {
                finishActions = value;
            }
        }
        private FinisheType type;
        public FinisheType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                RaisePropertyEvent("Type");
            }
        }
        public ProcessFinishEventArg()
        {
            // Callers can add exceptions straight away without assigning a list first.
            this.Exceptions = new List<Exception>();
        }

        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyEvent(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion



    }
}
