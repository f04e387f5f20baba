/*
 * Bindable model of one option offered when installation finishes: a title, enabled and checked
 * flags, and a command to run. Title, IsEnabled and IsChecked raise PropertyChanged with their own
 * name on every set, even when the value is unchanged, so bound UI refreshes each time.
 */
using System.ComponentModel;
using Kingdee.K3.Setup.Fx;
namespace Kingdee.K3.Setup.Fx
{
	public class FinishInstallAction:INotifyPropertyChanged
	{
		private	string title;

		public string Title
		{
			get { return title; }
			set { title = value; RaisePropertyEvent("Title"); }
		}
		private bool isEnabled;

		public bool IsEnabled
		{
			get { return isEnabled; }
			set { isEnabled = value; RaisePropertyEvent("IsEnabled"); }
		}
		private bool isChecked;

		public bool IsChecked
		{
			get { return isChecked; }
			set { isChecked = value; RaisePropertyEvent("IsChecked"); }
		}
		private Command command;

		public Command Command
		{
			get { return command; }
			// Unlike the other setters, this one raises no PropertyChanged, so a binding won't see
			// a command replaced after it was bound.
			set { command = value; }
		}

		public FinishInstallAction()
		{
			// Writes the field, not the property, so no change notification goes out during
			// construction; new actions start enabled.
			this.isEnabled = true;
		}
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		void RaisePropertyEvent(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
