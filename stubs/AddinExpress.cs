// Stand-in for the Office add-in framework (namespaces ObroVik.MSO and ObroVik.XL): it does the
// framework's work without Office. The host plays Office: it connects the module, calls back for
// a control by its Id or ControlTag, and changes the colour scheme.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroVik.XL;
using Excel = Microsoft.Office.Interop.Excel;

namespace ObroVik.MSO
{
    public enum ADXOfficeHostApp { ohaExcel }
    public enum ADXLoadBehavior { lbConnectFirstTime = 16 }
    public enum ADXRibbons { msrExcelWorkbook }
    public enum ADXRibbonXControlSize { Regular, Large }
    public enum ADXMsoButtonStyle { adxMsoButtonIcon, adxMsoButtonIconAndCaption }
    public enum ADXMsoButtonState { msoButtonUp = 0, msoButtonDown = -1 }
    public enum ADXMsoComboStyle { adxMsoComboLabel }
    public enum OfficeColorScheme { Blue, Silver, Black }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void OfficeColorSchemeChanged_EventHandler(object sender, OfficeColorScheme theme);
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXChange_EventHandler(object sender);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonOnActionChange_EventHandler(object sender, IRibbonControl Control, string text);

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public abstract class ADXAddinModule : Component
    {
        private static ADXAddinModule currentInstance;
        private OfficeColorScheme officeColorScheme;

        protected ADXAddinModule()
        {
            currentInstance = this;
        }

        public static ADXAddinModule CurrentInstance
        {
            get { return currentInstance; }
        }

        public string AddinName { get; set; }
        public ADXLoadBehavior LoadBehavior { get; set; }
        public string Namespace { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public object HostApplication { get; private set; }

        /// <summary>The module's settings key under HKEY_CURRENT_USER.</summary>
        public string RegistryKey
        {
            get { return @"Software\ObroVik\" + AddinName; }
        }

        public OfficeColorScheme OfficeColorScheme
        {
            get { return officeColorScheme; }
            set
            {
                if (officeColorScheme == value)
                    return;
                officeColorScheme = value;
                if (OfficeColorSchemeChanged != null)
                    OfficeColorSchemeChanged(this, value);
            }
        }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinBeginShutdown;
        public event ADXEvents_EventHandler AddinFinalize;
        public event OfficeColorSchemeChanged_EventHandler OfficeColorSchemeChanged;

        public abstract IContainer GetContainer();

        #region Office connection

        public void OnConnection(object AApplication)
        {
            HostApplication = AApplication;
            foreach (IComponent component in GetContainer().Components)
                if (component is ADXComponent)
                    ((ADXComponent)component).Connect(AApplication);
            Raise(AddinInitialize);
        }

        public void OnStartupComplete()
        {
            Raise(AddinStartupComplete);
        }

        public void OnBeginShutdown()
        {
            Raise(AddinBeginShutdown);
        }

        public void OnDisconnection()
        {
            Raise(AddinFinalize);
        }

        private void Raise(ADXEvents_EventHandler AHandler)
        {
            if (AHandler != null)
                AHandler(this, EventArgs.Empty);
        }

        /// <summary>Office's callback for the control with this Id or ControlTag: a click or a combo-box text.</summary>
        public void OnControlAction(string AIdOrTag, object AValue)
        {
            foreach (IComponent component in GetContainer().Components)
                if (component is ADXComponent)
                    ((ADXComponent)component).Action(AIdOrTag, AValue);
        }

        #endregion

        #region Registration

        private const string AddinsKey = @"Software\Microsoft\Office\Excel\Addins\";

        public static void ADXRegister(Type AType)
        {
            ADXAddinModule module = CreateForRegistration(AType);
            using (RegistryKey key = (module.RegisterForAllUsers ? Registry.LocalMachine : Registry.CurrentUser).CreateSubKey(AddinsKey + ProgId(AType)))
            {
                key.SetValue("FriendlyName", module.AddinName);
                key.SetValue("LoadBehavior", (int)module.LoadBehavior);
            }
        }

        public static void ADXUnregister(Type AType)
        {
            ADXAddinModule module = CreateForRegistration(AType);
            module.UninstallControls();
            (module.RegisterForAllUsers ? Registry.LocalMachine : Registry.CurrentUser).DeleteSubKeyTree(AddinsKey + ProgId(AType), false);
        }

        /// <summary>Registration runs outside Office: the module it creates does not become the current one.</summary>
        private static ADXAddinModule CreateForRegistration(Type AType)
        {
            ADXAddinModule current = currentInstance;
            ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(AType);
            currentInstance = current;
            return module;
        }

        private static string ProgId(Type AType)
        {
            return ((ProgIdAttribute)Attribute.GetCustomAttribute(AType, typeof(ProgIdAttribute))).Value;
        }

        /// <summary>Takes the module's command-bar controls away.</summary>
        public virtual void UninstallControls()
        {
            foreach (IComponent component in GetContainer().Components)
                if (component is ADXCommandBar)
                    ((ADXCommandBar)component).Controls.Clear();
        }

        #endregion
    }

    /// <summary>A designer component of the module: it joins the module's container.</summary>
    public class ADXComponent : Component
    {
        public ADXComponent(IContainer AContainer)
        {
            AContainer.Add(this);
        }

        internal virtual void Connect(object AApplication)
        {
        }

        internal virtual void Action(string AIdOrTag, object AValue)
        {
        }
    }

    #region Command bars

    public class ADXCommandBar : ADXComponent
    {
        public ADXCommandBar(IContainer AContainer) : base(AContainer)
        {
            Controls = new List<ADXCommandBarControl>();
        }

        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public List<ADXCommandBarControl> Controls { get; private set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public int UpdateCounter { get; set; }
    }

    public class ADXMainMenu : ADXCommandBar
    {
        public ADXMainMenu(IContainer AContainer) : base(AContainer)
        {
        }

        public ADXOfficeHostApp SupportedApp { get; set; }
    }

    public class ADXCommandBarControl : ADXComponent
    {
        public ADXCommandBarControl(IContainer AContainer) : base(AContainer)
        {
            Enabled = true;
        }

        /// <summary>
        /// Caption and the button and combo settings below are only kept in this stub; no menu or
        /// toolbar is built, unlike the framework, which places these controls on Excel's command
        /// bars.
        /// </summary>
        public string Caption { get; set; }
        public string ControlTag { get; set; }
        public int UpdateCounter { get; set; }
        public bool Enabled { get; set; }
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXCommandBarPopup(IContainer AContainer) : base(AContainer)
        {
            Controls = new List<ADXCommandBarControl>();
        }

        public List<ADXCommandBarControl> Controls { get; private set; }
    }

    public class ADXCommandBarButton : ADXCommandBarControl
    {
        public ADXCommandBarButton(IContainer AContainer) : base(AContainer)
        {
        }

        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXMsoButtonStyle Style { get; set; }
        public ADXMsoButtonState State { get; set; }
        public event ADXClick_EventHandler Click;

        internal override void Action(string AIdOrTag, object AValue)
        {
            if (AIdOrTag == ControlTag && Enabled && Click != null)
                Click(this);
        }
    }

    public class ADXCommandBarComboBox : ADXCommandBarControl
    {
        public ADXCommandBarComboBox(IContainer AContainer) : base(AContainer)
        {
            Items = new List<string>();
        }

        public ADXMsoComboStyle Style { get; set; }
        public int Width { get; set; }
        public List<string> Items { get; private set; }
        public string Text { get; set; }
        public event ADXChange_EventHandler Change;

        internal override void Action(string AIdOrTag, object AValue)
        {
            if (AIdOrTag != ControlTag || !Enabled)
                return;
            Text = (string)AValue;
            if (Change != null)
                Change(this);
        }
    }

    #endregion

    #region Ribbon

    public class ADXRibbonControl : ADXComponent, IRibbonControl
    {
        public ADXRibbonControl(IContainer AContainer) : base(AContainer)
        {
            Enabled = true;
        }

        /// <summary>
        /// Ribbon captions, tips, images and sizes are only kept in this stub; no ribbon is shown,
        /// unlike the framework, which builds Excel's ribbon from these controls.
        /// </summary>
        public string Caption { get; set; }
        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public Color ImageTransparentColor { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public bool Enabled { get; set; }
    }

    public class ADXRibbonTab : ADXRibbonControl
    {
        public ADXRibbonTab(IContainer AContainer) : base(AContainer)
        {
            Controls = new List<ADXRibbonControl>();
        }

        public List<ADXRibbonControl> Controls { get; private set; }
        public bool Shared { get; set; }
    }

    public class ADXRibbonGroup : ADXRibbonTab
    {
        public ADXRibbonGroup(IContainer AContainer) : base(AContainer)
        {
        }
    }

    public class ADXRibbonButton : ADXRibbonControl
    {
        public ADXRibbonButton(IContainer AContainer) : base(AContainer)
        {
        }

        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public bool Pressed { get; set; }
        public event ADXRibbonOnAction_EventHandler OnClick;

        internal override void Action(string AIdOrTag, object AValue)
        {
            if (AIdOrTag == Id && Enabled && OnClick != null)
                OnClick(this, this, Convert.ToBoolean(AValue));
        }
    }

    public class ADXRibbonItem
    {
        public string Caption { get; set; }
    }

    public class ADXRibbonComboBox : ADXRibbonControl
    {
        public ADXRibbonComboBox(IContainer AContainer) : base(AContainer)
        {
            Items = new List<ADXRibbonItem>();
        }

        public string SizeString { get; set; }
        public List<ADXRibbonItem> Items { get; private set; }
        public string Text { get; set; }
        public event ADXRibbonOnActionChange_EventHandler OnChange;

        internal override void Action(string AIdOrTag, object AValue)
        {
            if (AIdOrTag != Id || !Enabled)
                return;
            Text = (string)AValue;
            if (OnChange != null)
                OnChange(this, this, Text);
        }
    }

    #endregion
}

namespace ObroVik.XL
{
    using ObroVik.MSO;

    public delegate void ADXExcelSheet_EventHandler(object sender, object sheet, object range);
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostWindow_EventHandler(object sender, object hostObj, object window);
    public delegate void ADXBeforeTaskPaneInstanceCreateEventHandler(object sender, ADXBeforeTaskPaneInstanceCreateEventArgs e);

    [Flags]
    public enum ADXExcelAllowedDropPositions { Left = 1, Right = 2 }
    public enum ADXExcelTaskPanePosition { Right }

    public class ADXBeforeTaskPaneInstanceCreateEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>Hands on the host application's events once the module is connected.</summary>
    public class ADXExcelAppEvents : ADXComponent
    {
        public ADXExcelAppEvents(IContainer AContainer) : base(AContainer)
        {
        }

        public event ADXExcelSheet_EventHandler SheetSelectionChange;
        public event ADXHostActiveObject_EventHandler SheetActivate;
        public event ADXHostActiveObject_EventHandler SheetDeactivate;
        public event ADXHostWindow_EventHandler WindowActivate;
        public event ADXHostWindow_EventHandler WindowDeactivate;

        internal override void Connect(object AApplication)
        {
            Excel.AppEvents_Event events = (Excel.AppEvents_Event)AApplication;
            events.SheetSelectionChange += delegate(object Sh, Excel.Range Target) { if (SheetSelectionChange != null) SheetSelectionChange(this, Sh, Target); };
            events.SheetActivate += delegate(object Sh) { if (SheetActivate != null) SheetActivate(this, Sh); };
            events.SheetDeactivate += delegate(object Sh) { if (SheetDeactivate != null) SheetDeactivate(this, Sh); };
            events.WindowActivate += delegate(Excel.Workbook Wb, Excel.Window Wn) { if (WindowActivate != null) WindowActivate(this, Wb, Wn); };
            events.WindowDeactivate += delegate(Excel.Workbook Wb, Excel.Window Wn) { if (WindowDeactivate != null) WindowDeactivate(this, Wb, Wn); };
        }
    }

    /// <summary>
    /// A task pane: a window of its own; Active while it is the active window. Its close button
    /// hides it, so that it can be shown again.
    /// </summary>
    public class ADXExcelTaskPane : Form
    {
        public bool Active
        {
            get { return ActiveForm == this; }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }

    public class ADXExcelTaskPanesCollectionItem : ADXComponent
    {
        internal ADXAddinModule owner;

        public ADXExcelTaskPanesCollectionItem(IContainer AContainer) : base(AContainer)
        {
        }

        /// <summary>
        /// These pane settings are only stored: the stub's pane is a separate window that ignores
        /// drop positions, header, close button, position and theme, all of which the framework
        /// applies to the pane it docks inside Excel.
        /// </summary>
        public ADXExcelAllowedDropPositions AllowedDropPositions { get; set; }
        public bool AlwaysShowHeader { get; set; }
        public bool CloseButton { get; set; }
        public bool IsDragDropAllowed { get; set; }
        public bool IsHiddenStateAllowed { get; set; }
        public ADXExcelTaskPanePosition Position { get; set; }
        public string TaskPaneClassName { get; set; }
        public bool UseOfficeThemeForBackground { get; set; }
        public ADXExcelTaskPane TaskPaneInstance { get; private set; }

        /// <summary>Creates the pane of TaskPaneClassName, a class of the owner module's assembly.</summary>
        internal void CreateTaskPane()
        {
            TaskPaneInstance = (ADXExcelTaskPane)Activator.CreateInstance(owner.GetType().Assembly.GetType(TaskPaneClassName, true));
        }
    }

    public class ADXExcelTaskPanesManager : ADXComponent
    {
        public ADXExcelTaskPanesManager(IContainer AContainer) : base(AContainer)
        {
            Items = new List<ADXExcelTaskPanesCollectionItem>();
        }

        public List<ADXExcelTaskPanesCollectionItem> Items { get; private set; }
        public event ADXBeforeTaskPaneInstanceCreateEventHandler ADXBeforeTaskPaneInstanceCreate;

        public void SetOwner(ADXAddinModule AOwner)
        {
            foreach (ADXExcelTaskPanesCollectionItem item in Items)
                item.owner = AOwner;
        }

        /// <summary>When a workbook window activates, each pane not yet created is created, unless a handler cancels.</summary>
        internal override void Connect(object AApplication)
        {
            ((Excel.AppEvents_Event)AApplication).WindowActivate += delegate(Excel.Workbook Wb, Excel.Window Wn)
            {
                foreach (ADXExcelTaskPanesCollectionItem item in Items)
                {
                    ADXBeforeTaskPaneInstanceCreateEventArgs args = new ADXBeforeTaskPaneInstanceCreateEventArgs();
                    if (item.TaskPaneInstance == null && ADXBeforeTaskPaneInstanceCreate != null)
                        ADXBeforeTaskPaneInstanceCreate(this, args);
                    if (item.TaskPaneInstance == null && !args.Cancel)
                        item.CreateTaskPane();
                }
            };
        }
    }
}
