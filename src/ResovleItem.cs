/*
 * A bindable resolution option made of a code, a message and a selection flag. Every setter stores
 * the value and raises PropertyChanged with the property's name. It raises the event even when the
 * new value equals the old one, unlike the change-checked setters in CheckEnvBase.
 */
using System.ComponentModel;

namespace Kingdee.K3.Setup.Fx
{
    public class ResovleItem : INotifyPropertyChanged
    {
        private string code;

        private string message;

        private bool selected;

        public string Code
        {
            get
            {
                return this.code;
            }
            set
            {
                this.code = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Code"));
                }
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Message"));
                }
            }
        }

        public bool Selected
        {
            get
            {
                return this.selected;
            }
            set
            {
                this.selected = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                }
            }
        }

        public ResovleItem()
        {
        }

        /// <summary>
        /// Stays null until a handler subscribes, which is why each setter checks it before
        /// raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
