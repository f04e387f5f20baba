/*
 * Holds the five navigation buttons as Nav objects and switches their captions, visibility and
 * enabled state as a group. Nav raises PropertyChanged only when Name, Visible or Enable actually
 * changes, so a bound view updates only the buttons a call alters. GoStart sets only Visible.
 * GoNomalState and HideAll set captions and visibility, and GoNomalState then enables all five.
 * The remaining Go methods and Initialize set only Enable, so a full button state comes from
 * pairing a visibility call with an enable call.
 */
using System.ComponentModel;

namespace Kingdee.K3.Setup.Fx
{
    public class NavigationSetting:IChangeCulture
    {
        /// <summary>
        /// Static and shared by all instances. Each field holds one button caption in several
        /// languages, and its ToString result is what Nav.Name receives.
        /// </summary>
        static MutiLuanguageText start=new MutiLuanguageText("{2052:开始(_S)}{1028:開始(_S)}{1033:Start(_S)}");
        static MutiLuanguageText next = new MutiLuanguageText("{2052:下一步(_N)}{1028:下一步(_N)}{1033:Next(_N)}");
        static MutiLuanguageText previous = new MutiLuanguageText("{2052:上一步(_P)}{1028:上一步(_P)}{1033:Previous(_P)}");
        static MutiLuanguageText cancel = new MutiLuanguageText("{2052:取消(_C)}{1028:取消(_C)}{1033:Cancel(_C)}");
        static MutiLuanguageText complete = new MutiLuanguageText("{2052:完成(_F)}{1028:完成(_F)}{1033:Finish(_F)}");

        /// <summary>
        /// All five buttons start visible and enabled, as the Nav constructor sets them.
        /// </summary>
        public NavigationSetting()
        {
            Start = new Nav(start.ToString());
            Next = new Nav(next.ToString());
            Previous = new Nav(previous.ToString());
            Cancel = new Nav(cancel.ToString());
            Complete = new Nav(complete.ToString());
        }

        /// <summary>
        /// Only Visible changes here: Start shows alone, and the enable flags keep whatever an
        /// earlier call left.
        /// </summary>
        public void GoStart()
        {
            this.Start.Visible = true;
            this.Next.Visible = false;
            this.Previous.Visible = false;
            this.Cancel.Visible = false;
            this.Complete.Visible = false;
        }

        /// <summary>
        /// Restores the captions, hides Start and Complete, and shows Next, Previous and Cancel.
        /// Initialize then enables all five, so the hidden buttons end up enabled too.
        /// </summary>
        public void GoNomalState()
        {
            SetNav(Start, start.ToString(), false);
            SetNav(Complete, complete.ToString(), false);
            SetNav(Next, next.ToString(), true);
            SetNav(Previous, previous.ToString(), true);
            SetNav(Cancel, cancel.ToString(), true);
            this.Initialize();
        }

        /// <summary>
        /// Captions are reassigned on every call, but Nav raises Name only when the text differs.
        /// </summary>
        void SetNav(Nav nav,string name,bool visible)
        {
            nav.Name = name;
            nav.Visible = visible;
        }

        public Nav Start { get; set; }
        public Nav Next { get; set; }
        public Nav Previous { get; set; }
        public Nav Cancel { get; set; }
        public Nav Complete { get; set; }

        /// <summary>
        /// GoSetup, GoRepair and GoAddRemove set identical flags, enabling only Next and Cancel.
        /// </summary>
        public void GoSetup()
        {
            this.Start.Enable = false;
            this.Cancel.Enable = true;
            this.Complete.Enable = false;
            this.Next.Enable = true;
            this.Previous.Enable = false;
        }
        internal void Initialize()
        {
            this.Start.Enable = true;
            this.Cancel.Enable = true;
            this.Complete.Enable = true;
            this.Next.Enable = true;
            this.Previous.Enable = true;
        }
        /// <summary>
        /// Disables every button and leaves visibility unchanged.
        /// </summary>
        internal void GoCancell()
        {
            this.Start.Enable = false;
            this.Cancel.Enable = false;
            this.Complete.Enable = false;
            this.Next.Enable = false;
            this.Previous.Enable = false;
        }
        /// <summary>
        /// Only Complete stays enabled.
        /// </summary>
        internal void GoEnd()
        {
            this.Start.Enable = false;
            this.Cancel.Enable = false;
            this.Complete.Enable = true;
            this.Next.Enable = false;
            this.Previous.Enable = false;
        }

        /// <summary>
        /// Only Cancel stays enabled.
        /// </summary>
        public void GoRemoveAll()
        {
            this.Start.Enable = false;
            this.Cancel.Enable = true;
            this.Complete.Enable = false;
            this.Next.Enable = false;
            this.Previous.Enable = false;
        }

        public void GoRepair()
        {
            this.Start.Enable = false;
            this.Cancel.Enable = true;
            this.Complete.Enable = false;
            this.Next.Enable = true;
            this.Previous.Enable = false;
        }

        public void GoAddRemove()
        {
            this.Start.Enable = false;
            this.Cancel.Enable = true;
            this.Complete.Enable = false;
            this.Next.Enable = true;
            this.Previous.Enable = false;
        }

        public void HideAll()
        {
            this.SetNav(Start, start.ToString(), false);
            this.SetNav(Next, next.ToString(), false);
            this.SetNav(Previous, previous.ToString(), false);
            this.SetNav(Cancel, cancel.ToString(), false);
            this.SetNav(Complete, complete.ToString(), false);
        }
        /// <summary>
        /// Refreshes every caption from the static texts and leaves visibility and enabled state
        /// alone.
        /// </summary>
        public void ChangeCulture(System.Globalization.CultureInfo culture)
        {
            this.Start.Name = start.ToString();
            this.Next.Name = next.ToString();
            this.Previous.Name = previous.ToString();
            this.Cancel.Name = cancel.ToString();
            this.Complete.Name = complete.ToString();
        }
    }

    /// <summary>
    /// Observable state of one navigation button.
    /// </summary>
    public class Nav:INotifyPropertyChanged
    {
        public Nav(string name)
        {
            this.Name = name;
            this.Tooltip = "";
            this.Visible = true;
            this.Enable = true;
        }

        string name;
        public string Name
        {
            get { return name; }
            set
            {
                // Assigning an equal value is ignored, so bindings receive no redundant change
                // event.
                if (name != value)
                {
                    name = value;
                    this.FirePropertyChangedEvent("Name");
                }
            }
        }

        /// <summary>
        /// Unlike Name, Visible and Enable, Tooltip raises no PropertyChanged.
        /// </summary>
        public string Tooltip { get; set; }

        bool visible;
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    this.FirePropertyChangedEvent("Visible");
                }
            }
        }



        bool enable;
        public bool Enable
        {
            get { return enable; }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    this.FirePropertyChangedEvent("Enable");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void FirePropertyChangedEvent(string property)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
