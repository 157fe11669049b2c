/*
 * Adds a measurement-unit converter to Excel through Add-in Express. It builds a ribbon group, a
 * legacy command bar, a main-menu entry and a task pane, and wires them to Excel sheet and window
 * events. At startup the unit catalog is loaded into RootCollection, and BuildRibbonConverter
 * fills the Unit, From and To combo boxes; later changes to those boxes are written back to the
 * catalog and to the registry-backed Reg settings. Selection changes push the selected address and
 * first cell value into the task pane so it can recalculate. The Convert buttons run
 * DoProcessConvert under a progress dialog, which rewrites each non-formula cell of the selection
 * through RecalculateValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ObroVik.MSO;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using System.Reflection;
using System.Globalization;
using System.Threading;
using ObroVik.XL;
using ObroVik.AddIns.Common.XL;
using DevExpress.LookAndFeel;
using System.IO;

namespace ObroVik.AddIns.ValuesConverter
{
    /// <summary>
    ///   ADD-IN EXPRESS EXCEL ADD-IN
    /// </summary>
    [ProgId("xlValuesConverter.AddinModule")]
    [Guid("7EBA9608-5BB5-4ED6-A005-4855FA33F936")]

    public class AddinModule : ADXAddinModule
    {
        #region Registration/Activation

        public AddinModule()
        {
            // The skin assembly is registered before InitializeComponent, so its skins are already
            // available when the look-and-feel component created there is given a skin name.
            DevExpress.Skins.SkinManager.Default.RegisterAssembly(typeof(DevExpress.UserSkins.AblebitsSP).Assembly);

            // The instance of this type is COM-visible: ADX Add-in Module
            InitializeComponent();
            // The add-in is registered for the current user rather than for every user of the
            // machine.
            RegisterForAllUsers = false;
        }

        /// <summary>
        /// OldCulture holds the thread culture as it was before AddinInitialize switches the thread
        /// to the culture of Excel's UI language; newCulture holds that new culture.
        /// </summary>
        private CultureInfo newCulture, OldCulture;
        /// <summary>
        /// Reg is null until AddinStartupComplete creates it. BuildRibbonConverter,
        /// CommonMeasurementChange, ShowHelpAbout and the PanelVisible check all read it, so they
        /// must run after that point.
        /// </summary>
        public adxRegistry Reg;
        ADXCommandBar adxCommandBar1;
        ADXCommandBarButton adxCommandBarButton1;
        ADXRibbonTab adxRibbonTab;
        ADXRibbonGroup adxRibbonGroup1;
        ADXRibbonButton adxRibbonButton1;
        ADXExcelTaskPanesManager xlTaskPanesManager;
        ADXExcelAppEvents adxExcelEvents;
        ADXMainMenu adxMainMenu1;
        ADXCommandBarButton adxCommandBarButton2;
        System.Windows.Forms.ImageList imageList32;
        System.Windows.Forms.ImageList imageList16;
        ADXRibbonComboBox adxRibbonComboBoxMeasurement;
        ADXRibbonComboBox adxRibbonComboBoxFrom;
        ADXRibbonComboBox adxRibbonComboBoxTo;
        ADXRibbonButton adxRibbonButtonConvert;
        ADXExcelTaskPanesCollectionItem adxComboCollectionItem3;
        ADXCommandBarPopup adxCommandBarPopup1;
        ADXCommandBar adxCmBarConverter;
        ADXCommandBarComboBox adxCommandBarComboBoxMeasurement;
        ADXCommandBarComboBox adxCommandBarComboBoxFrom;
        ADXCommandBarComboBox adxCommandBarComboBoxTo;
        ADXCommandBarButton adxCommandBarButtonConvert;
        DefaultLookAndFeel defaultLookAndFeel1;
        private IContainer components;
        /// <summary>
        /// _userControl is cleared by AddinInitialize when Excel is not under user control or the
        /// check throws. Every button and combo-box handler, AddinStartupComplete and AddinFinalize
        /// then return at once.
        /// </summary>
        bool _userControl = true;

        #region Component Designer generated code

        /// <summary>
        /// The ribbon group and the "Quick Converter" command bar carry parallel Unit, From, To and
        /// Convert controls, each with its own change or click handler. Both menu buttons are wired
        /// to the same adxCommandBarButton1_Click handler. Image index 0 of each image list is the
        /// converter icon and index 1 the convert icon. The task-pane item names
        /// ValuesConverterCombo as the class it hosts.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));
            adxCommandBar1 = new ADXCommandBar(components);
            adxCommandBarButton1 = new ADXCommandBarButton(components);
            imageList16 = new System.Windows.Forms.ImageList(components);
            adxRibbonTab = new ADXRibbonTab(components);
            adxRibbonGroup1 = new ADXRibbonGroup(components);
            adxRibbonButton1 = new ADXRibbonButton(components);
            imageList32 = new System.Windows.Forms.ImageList(components);
            adxRibbonComboBoxMeasurement = new ADXRibbonComboBox(components);
            adxRibbonComboBoxFrom = new ADXRibbonComboBox(components);
            adxRibbonComboBoxTo = new ADXRibbonComboBox(components);
            adxRibbonButtonConvert = new ADXRibbonButton(components);
            xlTaskPanesManager = new ADXExcelTaskPanesManager(components);
            adxComboCollectionItem3 = new ADXExcelTaskPanesCollectionItem(components);
            adxExcelEvents = new ADXExcelAppEvents(components);
            adxMainMenu1 = new ADXMainMenu(components);
            adxCommandBarPopup1 = new ADXCommandBarPopup(components);
            adxCommandBarButton2 = new ADXCommandBarButton(components);
            adxCmBarConverter = new ADXCommandBar(components);
            adxCommandBarComboBoxMeasurement = new ADXCommandBarComboBox(components);
            adxCommandBarComboBoxFrom = new ADXCommandBarComboBox(components);
            adxCommandBarComboBoxTo = new ADXCommandBarComboBox(components);
            adxCommandBarButtonConvert = new ADXCommandBarButton(components);
            defaultLookAndFeel1 = new DefaultLookAndFeel(components);
            // 
            // adxCommandBar1
            // 
            adxCommandBar1.CommandBarName = "VendorSite.example";
            adxCommandBar1.CommandBarTag = "0143ccc8-4319-477c-98bf-a4c2439aa6fc";
            adxCommandBar1.Controls.Add(adxCommandBarButton1);
            adxCommandBar1.SupportedApps = ADXOfficeHostApp.ohaExcel;
            adxCommandBar1.UpdateCounter = 11;
            // 
            // adxCommandBarButton1
            // 
            adxCommandBarButton1.Caption = "Measurement Units Converter for Microsoft Excel";
            adxCommandBarButton1.ControlTag = "13c362ff-6371-4993-a7bf-aa506b105db8";
            adxCommandBarButton1.Image = 0;
            adxCommandBarButton1.ImageList = imageList16;
            adxCommandBarButton1.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            adxCommandBarButton1.Style = ADXMsoButtonStyle.adxMsoButtonIcon;
            adxCommandBarButton1.UpdateCounter = 9;
            adxCommandBarButton1.Click += new ADXClick_EventHandler(adxCommandBarButton1_Click);
            // 
            // imageList16
            // 
            imageList16.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList16.ImageStream");
            imageList16.TransparentColor = System.Drawing.Color.Transparent;
            imageList16.Images.SetKeyName(0, "Converter-16.bmp");
            imageList16.Images.SetKeyName(1, "Converter-2-16.bmp");
            // 
            // adxRibbonTab
            // 
            adxRibbonTab.Caption = "VendorSite.example";
            adxRibbonTab.Controls.Add(adxRibbonGroup1);
            adxRibbonTab.Id = "ABLEBITS.TAB";
            adxRibbonTab.Ribbons = ADXRibbons.msrExcelWorkbook;
            adxRibbonTab.Shared = true;
            // 
            // adxRibbonGroup1
            // 
            adxRibbonGroup1.Caption = "Data Management";
            adxRibbonGroup1.Controls.Add(adxRibbonButton1);
            adxRibbonGroup1.Controls.Add(adxRibbonComboBoxMeasurement);
            adxRibbonGroup1.Controls.Add(adxRibbonComboBoxFrom);
            adxRibbonGroup1.Controls.Add(adxRibbonComboBoxTo);
            adxRibbonGroup1.Controls.Add(adxRibbonButtonConvert);
            adxRibbonGroup1.Id = "ABLEBITS.TAB.GROUPS.DATAMANAGEMENT";
            adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            adxRibbonGroup1.Ribbons = ADXRibbons.msrExcelWorkbook;
            adxRibbonGroup1.Shared = true;
            // 
            // adxRibbonButton1
            // 
            adxRibbonButton1.Caption = "Units Converter";
            adxRibbonButton1.Id = "adxRibbonButton_147c1d6650114f38a34535ae139ad4f0";
            adxRibbonButton1.Image = 0;
            adxRibbonButton1.ImageList = imageList32;
            adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            adxRibbonButton1.Ribbons = ADXRibbons.msrExcelWorkbook;
            adxRibbonButton1.ScreenTip = "Measurement Units Converter for Microsoft Excel";
            adxRibbonButton1.Size = ADXRibbonXControlSize.Large;
            adxRibbonButton1.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButton1_OnClick);
            // 
            // imageList32
            // 
            imageList32.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList32.ImageStream");
            imageList32.TransparentColor = System.Drawing.Color.Fuchsia;
            imageList32.Images.SetKeyName(0, "Converter-32.png");
            imageList32.Images.SetKeyName(1, "Converter-2-32.png");
            // 
            // adxRibbonComboBoxMeasurement
            // 
            adxRibbonComboBoxMeasurement.Caption = "Unit:  ";
            adxRibbonComboBoxMeasurement.Id = "adxRibbonComboBox_ee9194ec099448cf8e83bd5cd25cf3d9";
            adxRibbonComboBoxMeasurement.ImageTransparentColor = System.Drawing.Color.Transparent;
            adxRibbonComboBoxMeasurement.Ribbons = ADXRibbons.msrExcelWorkbook;
            adxRibbonComboBoxMeasurement.ScreenTip = "Unit";
            adxRibbonComboBoxMeasurement.SizeString = "wwwwwwwwwwwww";
            adxRibbonComboBoxMeasurement.SuperTip = "Choose the measurement unit from the drop-down list. ";
            adxRibbonComboBoxMeasurement.OnChange += new ADXRibbonOnActionChange_EventHandler(adxRibbonComboBoxMeasurement_OnChange);
            // 
            // adxRibbonComboBoxFrom
            // 
            adxRibbonComboBoxFrom.Caption = "From:";
            adxRibbonComboBoxFrom.Id = "adxRibbonComboBox_7648b2c2e9a24ef48bcdd8875e01d172";
            adxRibbonComboBoxFrom.ImageTransparentColor = System.Drawing.Color.Transparent;
            adxRibbonComboBoxFrom.Ribbons = ADXRibbons.msrExcelWorkbook;
            adxRibbonComboBoxFrom.ScreenTip = "From";
            adxRibbonComboBoxFrom.SizeString = "wwwwwwwwwwwww";
            adxRibbonComboBoxFrom.SuperTip = "Select the unit to convert from in the drop-down list.";
            adxRibbonComboBoxFrom.OnChange += new ADXRibbonOnActionChange_EventHandler(adxRibbonComboBoxFrom_OnChange);
            // 
            // adxRibbonComboBoxTo
            // 
            adxRibbonComboBoxTo.Caption = "To:     ";
            adxRibbonComboBoxTo.Id = "adxRibbonComboBox_d926db5e3dd24c7e968af2e872522c18";
            adxRibbonComboBoxTo.ImageTransparentColor = System.Drawing.Color.Transparent;
            adxRibbonComboBoxTo.Ribbons = ADXRibbons.msrExcelWorkbook;
            adxRibbonComboBoxTo.ScreenTip = "To";
            adxRibbonComboBoxTo.SizeString = "wwwwwwwwwwwww";
            adxRibbonComboBoxTo.SuperTip = "Choose the unit to convert values into.";
            adxRibbonComboBoxTo.OnChange += new ADXRibbonOnActionChange_EventHandler(adxRibbonComboBoxTo_OnChange);
            // 
            // adxRibbonButtonConvert
            // 
            adxRibbonButtonConvert.Caption = "Convert Range";
            adxRibbonButtonConvert.Id = "adxRibbonButton_06a6e885e22b45c69860dd2cd45c726b";
            adxRibbonButtonConvert.Image = 1;
            adxRibbonButtonConvert.ImageList = imageList32;
            adxRibbonButtonConvert.ImageTransparentColor = System.Drawing.Color.Transparent;
            adxRibbonButtonConvert.Ribbons = ADXRibbons.msrExcelWorkbook;
            adxRibbonButtonConvert.ScreenTip = "Convert Range";
            adxRibbonButtonConvert.Size = ADXRibbonXControlSize.Large;
            adxRibbonButtonConvert.SuperTip = "Click on the Convert Range button to replace the selected values with the converted ones.";
            adxRibbonButtonConvert.OnClick += new ADXRibbonOnAction_EventHandler(adxRibbonButtonConvert_OnClick);
            // 
            // xlTaskPanesManager
            // 
            xlTaskPanesManager.Items.Add(adxComboCollectionItem3);
            xlTaskPanesManager.ADXBeforeTaskPaneInstanceCreate += new ADXBeforeTaskPaneInstanceCreateEventHandler(xlTaskPanesManager_ADXBeforeTaskPaneInstanceCreate);
            xlTaskPanesManager.SetOwner(this);
            // 
            // adxComboCollectionItem3
            // 
            adxComboCollectionItem3.AllowedDropPositions = ADXExcelAllowedDropPositions.Left | ADXExcelAllowedDropPositions.Right;
            adxComboCollectionItem3.AlwaysShowHeader = true;
            adxComboCollectionItem3.CloseButton = true;
            adxComboCollectionItem3.IsDragDropAllowed = true;
            adxComboCollectionItem3.IsHiddenStateAllowed = false;
            adxComboCollectionItem3.Position = ADXExcelTaskPanePosition.Right;
            adxComboCollectionItem3.TaskPaneClassName = "ObroVik.AddIns.ValuesConverter.ValuesConverterCombo";
            adxComboCollectionItem3.UseOfficeThemeForBackground = true;
            // 
            // adxExcelEvents
            // 
            adxExcelEvents.SheetSelectionChange += new ADXExcelSheet_EventHandler(adxExcelEvents_SheetSelectionChange);
            adxExcelEvents.SheetActivate += new ADXHostActiveObject_EventHandler(adxExcelEvents_SheetActivate);
            adxExcelEvents.SheetDeactivate += new ADXHostActiveObject_EventHandler(adxExcelEvents_SheetDeactivate);
            adxExcelEvents.WindowActivate += new ADXHostWindow_EventHandler(adxExcelEvents_WindowActivate);
            adxExcelEvents.WindowDeactivate += new ADXHostWindow_EventHandler(adxExcelEvents_WindowDeactivate);
            // 
            // adxMainMenu1
            // 
            adxMainMenu1.CommandBarName = "Worksheet Menu Bar";
            adxMainMenu1.CommandBarTag = "f045cf53-898c-457a-967c-986dfd53f5ae";
            adxMainMenu1.Controls.Add(adxCommandBarPopup1);
            adxMainMenu1.SupportedApp = ADXOfficeHostApp.ohaExcel;
            adxMainMenu1.SupportedApps = ADXOfficeHostApp.ohaExcel;
            adxMainMenu1.UpdateCounter = 11;
            // 
            // adxCommandBarPopup1
            // 
            adxCommandBarPopup1.Caption = "VendorSite.example";
            adxCommandBarPopup1.Controls.Add(adxCommandBarButton2);
            adxCommandBarPopup1.ControlTag = "ABLEBITS.ADDINS.TOOLBAR";
            adxCommandBarPopup1.UpdateCounter = 2;
            // 
            // adxCommandBarButton2
            // 
            adxCommandBarButton2.Caption = "Values Converter for Microsoft Excel";
            adxCommandBarButton2.ControlTag = "e309e950-3d2b-40bb-8dc3-a16466654b38";
            adxCommandBarButton2.Image = 0;
            adxCommandBarButton2.ImageList = imageList16;
            adxCommandBarButton2.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            adxCommandBarButton2.Style = ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            adxCommandBarButton2.UpdateCounter = 13;
            adxCommandBarButton2.Click += new ADXClick_EventHandler(adxCommandBarButton1_Click);
            // 
            // adxCmBarConverter
            // 
            adxCmBarConverter.CommandBarName = "Quick Converter";
            adxCmBarConverter.CommandBarTag = "b8a091fb-a4a7-4625-9015-d55534fb0e97";
            adxCmBarConverter.Controls.Add(adxCommandBarComboBoxMeasurement);
            adxCmBarConverter.Controls.Add(adxCommandBarComboBoxFrom);
            adxCmBarConverter.Controls.Add(adxCommandBarComboBoxTo);
            adxCmBarConverter.Controls.Add(adxCommandBarButtonConvert);
            adxCmBarConverter.SupportedApps = ADXOfficeHostApp.ohaExcel;
            adxCmBarConverter.UpdateCounter = 13;
            // 
            // adxCommandBarComboBoxMeasurement
            // 
            adxCommandBarComboBoxMeasurement.Caption = "Unit:";
            adxCommandBarComboBoxMeasurement.ControlTag = "85da1a68-92fd-4a8c-b0cc-46872cb49242";
            adxCommandBarComboBoxMeasurement.Style = ADXMsoComboStyle.adxMsoComboLabel;
            adxCommandBarComboBoxMeasurement.UpdateCounter = 8;
            adxCommandBarComboBoxMeasurement.Width = 150;
            adxCommandBarComboBoxMeasurement.Change += new ADXChange_EventHandler(adxCommandBarComboBoxMeasurement_Change);
            // 
            // adxCommandBarComboBoxFrom
            // 
            adxCommandBarComboBoxFrom.Caption = "From:";
            adxCommandBarComboBoxFrom.ControlTag = "3347285d-04cf-4524-867e-68fd2c2fa40e";
            adxCommandBarComboBoxFrom.Style = ADXMsoComboStyle.adxMsoComboLabel;
            adxCommandBarComboBoxFrom.UpdateCounter = 12;
            adxCommandBarComboBoxFrom.Width = 150;
            adxCommandBarComboBoxFrom.Change += new ADXChange_EventHandler(adxCommandBarComboBoxFrom_Change);
            // 
            // adxCommandBarComboBoxTo
            // 
            adxCommandBarComboBoxTo.Caption = "To:";
            adxCommandBarComboBoxTo.ControlTag = "7c2dd7a7-8fc4-4777-b46f-0b282d83f323";
            adxCommandBarComboBoxTo.Style = ADXMsoComboStyle.adxMsoComboLabel;
            adxCommandBarComboBoxTo.UpdateCounter = 12;
            adxCommandBarComboBoxTo.Width = 150;
            adxCommandBarComboBoxTo.Change += new ADXChange_EventHandler(adxCommandBarComboBoxTo_Change);
            // 
            // adxCommandBarButtonConvert
            // 
            adxCommandBarButtonConvert.Caption = "Convert Range";
            adxCommandBarButtonConvert.ControlTag = "23e576b3-5748-46db-bc68-580043076767";
            adxCommandBarButtonConvert.Image = 1;
            adxCommandBarButtonConvert.ImageList = imageList16;
            adxCommandBarButtonConvert.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            adxCommandBarButtonConvert.Style = ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            adxCommandBarButtonConvert.UpdateCounter = 11;
            adxCommandBarButtonConvert.Click += new ADXClick_EventHandler(adxCommandBarButtonConvert_Click);
            // 
            // defaultLookAndFeel1
            // 
            defaultLookAndFeel1.LookAndFeel.SkinName = "Ablebits_Blue1";
            // 
            // AddinModule
            // 
            AddinName = "Measurement Units Converter for Microsoft Excel";
            LoadBehavior = ADXLoadBehavior.lbConnectFirstTime;
            Namespace = "http://schemas.add-in-express.com/excel/customui";
            SupportedApps = ADXOfficeHostApp.ohaExcel;
            AddinInitialize += new ADXEvents_EventHandler(AddinModule_AddinInitialize);
            AddinStartupComplete += new ADXEvents_EventHandler(AddinModule_AddinStartupComplete);
            AddinFinalize += new ADXEvents_EventHandler(AddinModule_AddinFinalize);
            AddinBeginShutdown += new ADXEvents_EventHandler(AddinModule_AddinBeginShutdown);
            OfficeColorSchemeChanged += new OfficeColorSchemeChanged_EventHandler(AddinModule_OfficeColorSchemeChanged);
        }

        #endregion

        /// <summary>
        /// The container is created lazily, so a caller gets a usable non-null container even if it
        /// asks before InitializeComponent has run.
        /// </summary>
        public override IContainer GetContainer()
        {
            if (components == null)
                components = new Container();
            return components;
        }

        /// <summary>
        ///   COM Registration method -- do not remove or change the signature
        /// </summary>
        [ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            ADXRegister(t);
        }

        /// <summary>
        ///   COM Unregistration method -- do not remove or change the signature
        /// </summary>
        [ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }


        public static AddinModule CurrentInstance
        {
            // The "as" cast yields null when the current module instance is of another type; it
            // does not throw.
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }
        #endregion

        public Excel._Application ExcelApp
        {
            // ExcelApp is null when the host is not an Excel application, and each event handler
            // returns early in that case.
            get { return HostApplication as Excel._Application; }
        }

        /// <summary>
        /// Returns false at once when Activate is false. Otherwise it returns true for an activated
        /// copy or a trial with more than 5 days left. With 5 or fewer trial days on a
        /// non-activated copy, it shows the trial form and returns true only when that form closes
        /// with OK. Example: 3 days left and the user cancels gives false, and the caller then
        /// hides the pane.
        /// </summary>
        private bool ActivateTaskPane(bool Activate)
        {
            if (Activate)
            {
                using (AdxThreadInfo adxThreadInfo = new AdxThreadInfo())
                {
                    if (adxThreadInfo != null)
                    {
                        if (!adxThreadInfo.ActivatedVersion && adxThreadInfo.TrialDays <= 5)
                        {
                            if (adxThreadInfo.ShowTrialForm() == System.Windows.Forms.DialogResult.OK)
                                return true;
                            else
                                return false;
                        }
                        else
                            return true;
                    }
                    else
                        return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Keeps the ribbon toggle and both command-bar buttons in the same pressed or released
        /// state, so the pane toggle looks the same on the ribbon and the legacy menus.
        /// </summary>
        internal void ChangeButtonsState(bool APressed)
        {
            if (APressed)
            {
                adxRibbonButton1.Pressed = true;
                adxCommandBarButton1.State = ADXMsoButtonState.msoButtonDown;
                adxCommandBarButton2.State = ADXMsoButtonState.msoButtonDown;
            }
            else
            {
                adxRibbonButton1.Pressed = false;
                adxCommandBarButton1.State = ADXMsoButtonState.msoButtonUp;
                adxCommandBarButton2.State = ADXMsoButtonState.msoButtonUp;
            }
        }

        /// <summary>
        /// Feeds the task pane the address of the new selection and the raw Value2 of its top-left
        /// cell, then asks the pane to recalculate. Any COM or reflection error is swallowed, so a
        /// failing selection never raises an exception back into Excel's event.
        /// </summary>
        private void adxExcelEvents_SheetSelectionChange(object sender, object sheet, object range)
        {
            if (ExcelApp == null)
                return;

            if (range != null)
            {
                try
                {
                    // Cells[1, 1] is relative to the selection, so for C5:D9 it is C5. Its value
                    // is read late-bound through InvokeMember("Value2") to get the unformatted
                    // value.
                    object cell = (range as Excel.Range).Cells[1, 1];
                    if (adxComboCollectionItem3.TaskPaneInstance != null &&
                        adxComboCollectionItem3.TaskPaneInstance is ValuesConverterCombo)
                    {
                        // The AddressLocal arguments make both row and column absolute, follow
                        // Excel's current A1 or R1C1 reference style, and set External to true, so
                        // the address also carries the workbook and sheet.
                        if (range is Excel.Range)
                            (adxComboCollectionItem3.TaskPaneInstance as ValuesConverterCombo).UsedRangeAddress =
                                (range as Excel.Range).get_AddressLocal(true, true, ExcelApp.ReferenceStyle,
                                                                        true, System.Type.Missing);
                        (adxComboCollectionItem3.TaskPaneInstance as ValuesConverterCombo)._CurrentValue =
                            cell.GetType().InvokeMember("Value2", System.Reflection.BindingFlags.GetProperty, null,
                                                        cell, null);
                        (adxComboCollectionItem3.TaskPaneInstance as ValuesConverterCombo).RecalculateValues();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Enables the controls only when the activated sheet is a worksheet; EnableButtons(false)
        /// also hides the pane, for example on a chart sheet. For a worksheet it refreshes the pane
        /// from that sheet's selection and active cell, swallowing errors as the selection handler
        /// does.
        /// </summary>
        private void adxExcelEvents_SheetActivate(object sender, object hostObj)
        {
            if (ExcelApp == null)
                return;

            EnableButtons(adxWorksheetUtils.IsWorksheet(hostObj));
            if (hostObj is Excel._Worksheet &&
                adxComboCollectionItem3.TaskPaneInstance != null &&
                adxComboCollectionItem3.TaskPaneInstance is ValuesConverterCombo)
            {
                try
                {
                    Excel.Range range = ExcelApp.Selection as Excel.Range;
                    if (range != null)
                        (adxComboCollectionItem3.TaskPaneInstance as ValuesConverterCombo).UsedRangeAddress = range.get_AddressLocal(true, true, ExcelApp.ReferenceStyle, true, System.Type.Missing);
                    (adxComboCollectionItem3.TaskPaneInstance as ValuesConverterCombo)._CurrentValue = ExcelApp.ActiveCell.GetType().InvokeMember("Value2", System.Reflection.BindingFlags.GetProperty, null, ExcelApp.ActiveCell, null);
                    (adxComboCollectionItem3.TaskPaneInstance as ValuesConverterCombo).RecalculateValues();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The enable state is taken from ExcelApp.ActiveSheet, the sheet now active, rather than
        /// from the sheet being deactivated.
        /// </summary>
        private void adxExcelEvents_SheetDeactivate(object sender, object hostObj)
        {
            if (ExcelApp == null)
                return;

            EnableButtons(adxWorksheetUtils.IsWorksheet(ExcelApp.ActiveSheet));
        }

        /// <summary>
        /// Runs in two steps, with a return between them. First it checks Excel's UserControl flag;
        /// when it is false or cannot be read, it clears _userControl and stops. Otherwise it
        /// switches the thread culture to Excel's UI language, initializes the shared Excel helpers
        /// and applies the skin. Any failure in the second step is swallowed, which leaves the
        /// thread culture unchanged if the culture lookup throws.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            try
            {
                if (!ExcelApp.UserControl)
                {
                    _userControl = false;
                    return;
                }
            }
            catch
            {
                _userControl = false;
                return;
            }

            try
            {
                OldCulture = Thread.CurrentThread.CurrentCulture;
                // get_LanguageID returns a numeric locale identifier for Excel's UI language, and
                // the CultureInfo is built from that number.
                newCulture = new CultureInfo(ExcelApp.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI));
                Thread.CurrentThread.CurrentCulture = newCulture;
                // adxExcelUtils.Application.appVersion, which every click handler checks for
                // ExcelVersion.Unknown, comes from the helper initialized here.
                adxExcelUtils.Initialize(ExcelApp);
                ChangeSkinStyle(OfficeColorScheme);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-enables the ribbon and command-bar controls on unload; no check is made of which
        /// sheet is active.
        /// </summary>
        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            if (!_userControl)
                return;

            EnableButtons(true);
        }

        /// <summary>
        /// Maps the Office color scheme to a skin name through adxSkinUtils and applies it to the
        /// default DevExpress look and feel, so the add-in's forms follow the Office theme.
        /// </summary>
        private void ChangeSkinStyle(OfficeColorScheme theme)
        {
            UserLookAndFeel.Default.SetSkinStyle(ObroVik.AddIns.Common.adxSkinUtils.GetSkinName(theme));
        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles the ribbon toggle. On an unknown Excel version it releases both ribbon buttons,
        /// shows a warning with the assembly version and stops. Otherwise the licence gate decides:
        /// on success ShowPanel toggles the pane, and on refusal an existing pane is hidden.
        /// </summary>
        private void adxRibbonButton1_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (!_userControl)
                return;

            if (adxExcelUtils.Application.appVersion == ExcelVersion.Unknown)
            {
                adxRibbonButton1.Pressed = false;
                adxRibbonButtonConvert.Pressed = false;
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                string ver = asm.GetName().Version.ToString();
                DevExpress.XtraEditors.XtraMessageBox.Show(string.Format(" Sorry, {0} version {1} does not support your Microsoft Office version.\n\r\n\rPlease go to vendorsite.example website to check for updates or email to support@vendorsite.example.", "Measurement Units Converter for Microsoft Excel", ver), "Measurement Units Converter for Microsoft Excel",
                                                           System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            bool result = ActivateTaskPane(true);
            if (result)
            {
                ShowPanel();
            }
            else
            {
                if (adxComboCollectionItem3.TaskPaneInstance != null)
                    adxComboCollectionItem3.TaskPaneInstance.Hide();
            }
        }

        /// <summary>
        /// Runs only while Reg.FirstStart is true. It clears the flag before showing the about form
        /// and the first-start help page, so they appear on one startup only.
        /// </summary>
        private void ShowHelpAbout()
        {
            if (Reg.FirstStart)
            {
                using (AdxThreadInfo adxThreadInfo = new AdxThreadInfo())
                {
                    if (adxThreadInfo != null)
                    {
                        Reg.FirstStart = false;
                        adxThreadInfo.ShowAboutForm(false);
                        ObroVik.AddIns.Common.adxHtmlHelp.ShowHelp(Consts.HelpFilename, "/first-start.html");
                    }
                }
            }
        }

        /// <summary>
        /// Automatic pane creation is cancelled in ADXBeforeTaskPaneInstanceCreate, so the pane is
        /// created on demand by invoking the item's non-public CreateTaskPane method through
        /// reflection. Each call then toggles the pane: if it is both active and visible it is
        /// hidden, otherwise it is shown and activated. Finally the pane is seeded with the active
        /// cell's value and the selection address.
        /// </summary>
        private void ShowPanel()
        {
            if (adxComboCollectionItem3.TaskPaneInstance == null)
            {
                adxComboCollectionItem3.GetType().InvokeMember("CreateTaskPane", System.Reflection.BindingFlags.Instance
                                                               | System.Reflection.BindingFlags.InvokeMethod |
                                                               System.Reflection.BindingFlags.NonPublic, null,
                                                               adxComboCollectionItem3, null);
            }

            if (adxComboCollectionItem3.TaskPaneInstance.Active && adxComboCollectionItem3.TaskPaneInstance.Visible)
                adxComboCollectionItem3.TaskPaneInstance.Hide();
            else
            {
                adxComboCollectionItem3.TaskPaneInstance.Show();
                adxComboCollectionItem3.TaskPaneInstance.Activate();
            }

            if (adxComboCollectionItem3.TaskPaneInstance != null)
            {
                // When there is no active cell the seeding is skipped. Here the value and
                // RecalculateValues come before the address, the reverse of the selection-change
                // handler.
                var cell = ExcelApp.ActiveCell;
                if (cell != null && adxComboCollectionItem3.TaskPaneInstance is ValuesConverterCombo)
                {
                    (adxComboCollectionItem3.TaskPaneInstance as ValuesConverterCombo)._CurrentValue = cell.GetType().InvokeMember("Value2", System.Reflection.BindingFlags.GetProperty, null, cell, null);
                    (adxComboCollectionItem3.TaskPaneInstance as ValuesConverterCombo).RecalculateValues();
                    var selection = ExcelApp.Selection;
                    if (selection != null && selection is Excel.Range) {
                        (adxComboCollectionItem3.TaskPaneInstance as ValuesConverterCombo).UsedRangeAddress = (selection as Excel.Range).get_AddressLocal(true, true, ExcelApp.ReferenceStyle, true, System.Type.Missing);
                    }   
                }
            }
        }

        /// <summary>
        /// Startup order matters here. Reg is created before anything reads it, and the version
        /// check can stop startup. RootCollection is built before BuildRibbonConverter fills the
        /// combos from it. Only then is the pane restored if it was visible last time.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            if (!_userControl)
                return;

            EnableButtons(true);

            // Reg wraps the add-in's registry key and provides FirstStart, PanelVisible and
            // ActiveMeasurement.
            Reg = new adxRegistry(this.RegistryKey);

            if (adxExcelUtils.Application.appVersion == ExcelVersion.Unknown)
            {
                adxRibbonButton1.Pressed = false;
                adxRibbonButtonConvert.Pressed = false;
                adxCommandBarButton1.State = ADXMsoButtonState.msoButtonUp;
                adxCommandBarButton2.State = ADXMsoButtonState.msoButtonUp;
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                string ver = asm.GetName().Version.ToString();
                DevExpress.XtraEditors.XtraMessageBox.Show(string.Format(" Sorry, {0} version {1} does not support your Microsoft Office version.\n\r\n\rPlease go to vendorsite.example website to check for updates or email to support@vendorsite.example.", "Measurement Units Converter for Microsoft Excel", ver), "Measurement Units Converter for Microsoft Excel",
                                                           System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            ShowHelpAbout();
            // The dimension catalog must exist before BuildRibbonConverter and any of the combo
            // handlers, because they all look units up in RootCollection.
            RootCollection = new DimensionClasses();

            BuildRibbonConverter();

            if (CurrentInstance.Reg.PanelVisible)
            {
                ShowPanel();

                if (adxComboCollectionItem3.TaskPaneInstance != null)
                {
                    using (AdxThreadInfo info = new AdxThreadInfo())
            {
                        if (info != null)
                        {
                            // Short-circuit && shows the trial form only when the copy is neither
                            // registered nor activated, has 5 or fewer trial days and the pane is
                            // visible. If the user then closes it without OK, the pane is hidden
                            // and every toggle is released.
                            if (!info.RegisteredVersion && !info.ActivatedVersion && info.TrialDays <= 5 && adxComboCollectionItem3.TaskPaneInstance.Visible && info.ShowTrialForm() != System.Windows.Forms.DialogResult.OK)
                            {
                                adxComboCollectionItem3.TaskPaneInstance.Hide();
                                adxRibbonButton1.Pressed = false;
                                adxCommandBarButton1.State = ADXMsoButtonState.msoButtonUp;
                                adxCommandBarButton2.State = ADXMsoButtonState.msoButtonUp;
                            }
                        }
                        else
                        {
                            adxComboCollectionItem3.TaskPaneInstance.Hide();
                            adxRibbonButton1.Pressed = false;
                            adxCommandBarButton1.State = ADXMsoButtonState.msoButtonUp;
                            adxCommandBarButton2.State = ADXMsoButtonState.msoButtonUp;
                        }
                    }
                }
            }
        }

        private void xlTaskPanesManager_ADXBeforeTaskPaneInstanceCreate(object sender, ADXBeforeTaskPaneInstanceCreateEventArgs e)
        {
            // Every creation request raised through this event is cancelled; ShowPanel creates the
            // pane itself instead.
            e.Cancel = true;
        }

        /// <summary>
        /// Shared by both legacy menu buttons. It follows the same path as the ribbon toggle, but
        /// on an unknown version it releases the command-bar buttons instead of the ribbon ones.
        /// </summary>
        private void adxCommandBarButton1_Click(object sender)
        {
            if (!_userControl)
                return;

            if (adxExcelUtils.Application.appVersion == ExcelVersion.Unknown)
            {
                adxCommandBarButton1.State = ADXMsoButtonState.msoButtonUp;
                adxCommandBarButton2.State = ADXMsoButtonState.msoButtonUp;
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                string ver = asm.GetName().Version.ToString();
                DevExpress.XtraEditors.XtraMessageBox.Show(string.Format(" Sorry, {0} version {1} does not support your Microsoft Office version.\n\r\n\rPlease go to vendorsite.example website to check for updates or email to support@vendorsite.example.", "Measurement Units Converter for Microsoft Excel", ver), "Measurement Units Converter for Microsoft Excel",
                                                           System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            bool result = ActivateTaskPane(true);
            if (result)
            {
                ShowPanel();
            }
            else
            {
                if (adxComboCollectionItem3.TaskPaneInstance != null)
                    adxComboCollectionItem3.TaskPaneInstance.Hide();
            }
        }

        /// <summary>
        /// Disabling also hides the pane. Only the ribbon toggle, the ribbon Convert button, the
        /// three ribbon combo boxes and the two legacy menu buttons change state; the Quick
        /// Converter combo boxes and its Convert button are left as they are.
        /// </summary>
        private void EnableButtons(bool AEnabled)
        {
            if (!AEnabled && adxComboCollectionItem3.TaskPaneInstance != null)
                adxComboCollectionItem3.TaskPaneInstance.Hide();
            adxRibbonButton1.Enabled = AEnabled;
            adxRibbonButtonConvert.Enabled = AEnabled;
            adxRibbonComboBoxMeasurement.Enabled = AEnabled;
            adxRibbonComboBoxFrom.Enabled = AEnabled;
            adxRibbonComboBoxTo.Enabled = AEnabled;
            adxCommandBarButton1.Enabled = AEnabled;
            adxCommandBarButton2.Enabled = AEnabled;
        }

        private void adxExcelEvents_WindowActivate(object sender, object hostObj, object window)
        {
            if (ExcelApp == null)
                return;

            // Decides from the sheet that is active once the new window is active, so a window
            // showing a chart sheet disables the controls.
            EnableButtons(adxWorksheetUtils.IsWorksheet(ExcelApp.ActiveSheet));
        }

        /// <summary>
        /// Disables the controls only when no workbook is left open, for example after the last one
        /// closes. The Workbooks COM reference is released in finally, even if Count throws.
        /// </summary>
        private void adxExcelEvents_WindowDeactivate(object sender, object hostObj, object window)
        {
            if (ExcelApp == null)
                return;

            Excel.Workbooks workbooks = ExcelApp.Workbooks;
            if (workbooks != null)
            {
                try
                {
                    if (workbooks.Count <= 0)
                        EnableButtons(false);
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workbooks);
                }
            }
        }
        /// <summary>
        /// The dimension catalog. Each entry's DimXml has a Visible flag and a Collection of
        /// measurement types, and GetUnitsByName finds the units for a type name.
        /// </summary>
        internal DimensionClasses RootCollection;

        /// <summary>
        /// Collects the _Type of every visible entry inside visible dimensions and sorts it, then
        /// fills both Unit combo boxes in that order. It selects the saved ActiveMeasurement, or
        /// the first sorted name when nothing is saved. Example: visible types Length, Area and
        /// Mass list as Area, Length, Mass, and with no saved value Area is selected.
        /// </summary>
        internal void BuildRibbonConverter()
        {
            List<string> strList = new List<string>();
            int i, j;
            for (i = 0; i < RootCollection.Count; i++)
            {
                if (RootCollection[i].DimXml.Visible)
                {
                    for (j = 0; j < RootCollection[i].DimXml.Collection.Count; j++)
                    {
                        if (RootCollection[i].DimXml.Collection[j].Visible)
                            strList.Add(RootCollection[i].DimXml.Collection[j]._Type);
                    }
                }
            }
            strList.Sort();
            adxRibbonComboBoxMeasurement.Items.Clear();
            adxCommandBarComboBoxMeasurement.Items.Clear();
            ADXRibbonItem item;
            for (i = 0; i < strList.Count; i++)
            {
                item = new ADXRibbonItem();
                item.Caption = strList[i];
                adxRibbonComboBoxMeasurement.Items.Add(item);
                adxCommandBarComboBoxMeasurement.Items.Add(strList[i]);
            }
            string text = Reg.ActiveMeasurement;
            // An empty string in Reg.ActiveMeasurement means no measurement has been saved yet.
            if (text == "")
                text = strList[0];
            adxRibbonComboBoxMeasurement.Text = text;
            adxCommandBarComboBoxMeasurement.Text = text;
            // CommonMeasurementChange already rebuilds the From and To lists and stores the choice
            // in Reg; the following BuildTree rebuilds them again from the ribbon text.
            CommonMeasurementChange(text);
            BuildTree(adxRibbonComboBoxMeasurement.Text);
        }

        /// <summary>
        /// Looks up the units of the named dimension; if none are found, the From and To lists keep
        /// their current items. Both lists get the same captions: the unit name, followed by the
        /// system between Consts.classDelimiterStart and Consts.classDelimiterEnd when the unit has
        /// one. Each ribbon item and the matching command-bar string are added together, so both
        /// surfaces list the same items.
        /// </summary>
        private void BuildTree(string ADimensionName)
        {
            DimensionUnits units = RootCollection.GetUnitsByName(ADimensionName);
            ADXRibbonItem item = null;
            if (units == null)
                return;

            adxRibbonComboBoxFrom.Items.Clear();
            adxCommandBarComboBoxFrom.Items.Clear();
            int i;
            // The loop walks the units from the last index down to 0, so units stored as 0, 1, 2
            // are listed as 2, 1, 0.
            for (i = units.Count - 1; i >= 0; i--)
            {
                item = new ADXRibbonItem();
                if (units[i]._System != "")
                {
                    item.Caption = units[i]._Name + Consts.classDelimiterStart + units[i]._System + Consts.classDelimiterEnd;
                }
                else
                {
                    item.Caption = units[i]._Name;
                }
                adxRibbonComboBoxFrom.Items.Add(item);
                adxCommandBarComboBoxFrom.Items.Add(item.Caption);
            }
            adxRibbonComboBoxTo.Items.Clear();
            adxCommandBarComboBoxTo.Items.Clear();
            for (i = units.Count - 1; i >= 0; i--)
            {
                item = new ADXRibbonItem();
                if (units[i]._System != "")
                {
                    item.Caption = units[i]._Name + Consts.classDelimiterStart + units[i]._System + Consts.classDelimiterEnd;
                }
                else
                {
                    item.Caption = units[i]._Name;
                }
                adxRibbonComboBoxTo.Items.Add(item);
                adxCommandBarComboBoxTo.Items.Add(item.Caption);
            }
            // The saved From unit is shown by its bare _Name, without the system suffix. When the
            // saved name is not found, only the ribbon box is cleared and the command-bar text is
            // left as it was.
            DimensionUnit fromUnit = units.GetUnitByName(units._ConvertFromUnit);
            if (fromUnit != null)
            {
                adxRibbonComboBoxFrom.Text = fromUnit._Name;
                adxCommandBarComboBoxFrom.Text = fromUnit._Name;
            }
            else
                adxRibbonComboBoxFrom.Text = "";
            DimensionUnit toUnit = units.GetUnitByName(units._ConvertToUnit);
            if (toUnit != null)
            {
                adxRibbonComboBoxTo.Text = toUnit._Name;
                adxCommandBarComboBoxTo.Text = toUnit._Name;
            }
            else
                adxRibbonComboBoxTo.Text = "";
        }

        /// <summary>
        /// BuildTree runs before the choice is saved to Reg, so a name with no units still gets
        /// stored.
        /// </summary>
        private void CommonMeasurementChange(string MeasurementText)
        {
            BuildTree(MeasurementText);
            Reg.ActiveMeasurement = MeasurementText;
        }

        private void adxRibbonComboBoxMeasurement_OnChange(object sender, IRibbonControl Control, string text)
        {
            if (!_userControl)
                return;

            CommonMeasurementChange(text);
        }

        private void adxCommandBarComboBoxMeasurement_Change(object sender)
        {
            if (!_userControl)
                return;

            CommonMeasurementChange(adxCommandBarComboBoxMeasurement.Text);
        }

        /// <summary>
        /// Stores the chosen text as the dimension's default From unit and saves the whole catalog
        /// through its owner, so BuildTree can restore it later. An unknown measurement name
        /// changes nothing.
        /// </summary>
        private void ComboBoxFromChange(string MeasurementText, string text)
        {
            DimensionUnits units = RootCollection.GetUnitsByName(MeasurementText);
            if (units != null)
            {
                units._ConvertFromUnit = text;
                units._XmlOwner.SaveCollection();
            }
        }

        /// <summary>
        /// Each surface pairs its own From box with its own Unit box: the command bar reads its
        /// Unit combo, the ribbon handler reads the ribbon one.
        /// </summary>
        private void adxCommandBarComboBoxFrom_Change(object sender)
        {
            if (!_userControl)
                return;
            ComboBoxFromChange(adxCommandBarComboBoxMeasurement.Text, adxCommandBarComboBoxFrom.Text);
        }

        private void adxRibbonComboBoxFrom_OnChange(object sender, IRibbonControl Control, string text)
        {
            if (!_userControl)
                return;

            ComboBoxFromChange(adxRibbonComboBoxMeasurement.Text, text);
        }

        /// <summary>
        /// Works like ComboBoxFromChange but stores _ConvertToUnit, persisting the default target
        /// unit for that dimension.
        /// </summary>
        private void ComboBoxToChange(string MeasurementText, string text)
        {
            DimensionUnits units = RootCollection.GetUnitsByName(MeasurementText);
            if (units != null)
            {
                units._ConvertToUnit = text;
                units._XmlOwner.SaveCollection();
            }

        }

        private void adxCommandBarComboBoxTo_Change(object sender)
        {
            if (!_userControl)
                return;
            ComboBoxToChange(adxCommandBarComboBoxMeasurement.Text, adxCommandBarComboBoxTo.Text);
        }

        private void adxRibbonComboBoxTo_OnChange(object sender, IRibbonControl Control, string text)
        {
            if (!_userControl)
                return;
            ComboBoxToChange(adxRibbonComboBoxMeasurement.Text, text);
        }

        /// <summary>
        /// Returns the input unchanged when From or To is empty, when the measurement name is
        /// unknown or when the To unit is not found. Otherwise the target unit converts the value
        /// from FromText. Example: Length with From Foot and To Meter asks the Meter unit to
        /// convert from Foot.
        /// </summary>
        public object RecalculateValue(object ANewValue, string MeasurementText, string FromText, string ToText)
        {
            if (FromText == "" || ToText == "")
                return ANewValue;

            DimensionUnits units = RootCollection.GetUnitsByName(MeasurementText);
            if (units != null)
            {
                DimensionUnit toUnit = units.GetUnitByName(ToText);
                if (toUnit != null)
                    return toUnit.ConvertFrom(ANewValue, FromText);
            }
            return ANewValue;
        }

        /// <summary>
        /// Converts every cell of every area in place, but only after two checks: Excel must not be
        /// in cell-edit mode, and the licence must allow conversion. The loops check ex.Cancel
        /// before each area, each column and each cell, so a cancel in the progress dialog stops at
        /// the next cell.
        /// </summary>
        private void ConvertRange(Excel.Range ARange, ObroVik.AddIns.Templates.ProgressValueArgs ex)
        {
            // test if a cell is being edited, if yes show a message and exit
            try
            {
                // Switching Interactive off and back on throws while a cell is being edited, so
                // the toggle serves as a probe for edit mode; it leaves Interactive set to true.
                ExcelApp.Interactive = false;
                ExcelApp.Interactive = true;
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("A cell is being edited in Excel. Please finish editing and run Measurement Units Converter for Excel.");
                return;
            }
            bool pressed = false;
            // When DataObj holds true, the ribbon combo boxes supply the measurement, From and To
            // texts; otherwise, including when DataObj is not a bool, the command-bar boxes do.
            if (ex.DataObj is bool)
                pressed = Convert.ToBoolean(ex.DataObj);

            using (AdxThreadInfo info = new AdxThreadInfo())
            {
                if (info != null)
                {
                    // Cells are changed only for a copy that is both registered and activated, or
                    // one with trial days left; otherwise the method ends without touching any
                    // cell.
                    if ((info.RegisteredVersion && info.ActivatedVersion) || (info.TrialDays > 0))
                    {
                        // convert values 
                        int areasCount = adxRangeUtils.RangeAreasCount(ARange);
                        // Areas is a 1-based COM collection. A selection such as A1:A3,C1 has two
                        // areas, and each area is walked separately.
                        for (int areasCounter = 1; areasCounter <= areasCount; areasCounter++)
                        {
                            if (ex.Cancel)
                                break;
                            Excel.Range area = ARange.Areas[areasCounter];
                            int clmnCount = adxRangeUtils.ColumnsCount(area);
                            int rowCount = adxRangeUtils.RowsCount(area);
                            for (int i = 1; i <= clmnCount; i++)
                            {
                                if (ex.Cancel)
                                    break;
                                for (int x = 1; x <= rowCount; x++)
                                {
                                    if (ex.Cancel)
                                        break;
                                    // Cells[x, i] is row x, column i relative to the area, so
                                    // columns are the outer loop and rows the inner one.
                                    object oCell = area.Cells[x, i];
                                    object currentVal = null;
                                    try
                                    {
                                        currentVal = oCell.GetType().InvokeMember("Value2", System.Reflection.BindingFlags.GetProperty, null, oCell, new object[0]);
                                    }
                                    catch
                                    {
                                        // When Value2 cannot be read, break leaves only the row
                                        // loop, and processing moves on to the next column of the
                                        // same area.
                                        break;
                                    }
                                    object newValue;
                                    if (pressed)
                                    {
                                        newValue = RecalculateValue(currentVal, adxRibbonComboBoxMeasurement.Text, adxRibbonComboBoxFrom.Text, adxRibbonComboBoxTo.Text);
                                    }
                                    else
                                    {
                                        newValue = RecalculateValue(currentVal, adxCommandBarComboBoxMeasurement.Text, adxCommandBarComboBoxFrom.Text, adxCommandBarComboBoxTo.Text);
                                    }
                                    // A formula cell is left as it is, so its formula is not
                                    // replaced by a constant; other cells get Value2 back even when
                                    // RecalculateValue returned the input unchanged.
                                    if (!true.Equals(oCell.GetType().InvokeMember("HasFormula", System.Reflection.BindingFlags.GetProperty, null, oCell, new object[0])))
                                        oCell.GetType().InvokeMember("Value2", System.Reflection.BindingFlags.SetProperty, null, oCell, new object[] { newValue });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs as the progress method. It converts only when the current selection is a cell
        /// range, passing along the range that adxRangeUtils.GetUsedDataRange returns for it.
        /// </summary>
        private void DoProcessConvert(ObroVik.AddIns.Templates.ProgressValueArgs ex)
        {
            if (ExcelApp.Selection is Excel.Range)
                ConvertRange(adxRangeUtils.GetUsedDataRange(ExcelApp.Selection as Excel.Range), ex);
        }

        /// <summary>
        /// Handles the command-bar Convert button. It applies the same unknown-version guard as the
        /// other buttons, then runs the conversion through the progress dialog.
        /// </summary>
        private void adxCommandBarButtonConvert_Click(object sender)
        {
            if (!_userControl)
                return;

            if (adxExcelUtils.Application.appVersion == ExcelVersion.Unknown)
            {
                adxCommandBarButton1.State = ADXMsoButtonState.msoButtonUp;
                adxCommandBarButton2.State = ADXMsoButtonState.msoButtonUp;
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                string ver = asm.GetName().Version.ToString();
                DevExpress.XtraEditors.XtraMessageBox.Show(string.Format(" Sorry, {0} version {1} does not support your Microsoft Office version.\n\r\n\rPlease go to vendorsite.example website to check for updates or email to support@vendorsite.example.", "Measurement Units Converter for Microsoft Excel", ver), "Measurement Units Converter for Microsoft Excel",
                                                           System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            if (ExcelApp.Selection is Excel.Range)
            {
                // The second argument is true only above 5000 cells: for example A1:B3000 holds
                // 6000 cells and passes true, while A1:B100 passes false. The last argument is
                // false here and true in the ribbon Convert handler.
                ObroVik.AddIns.Templates.ProgressForm.DialogExecuteThread(new ObroVik.AddIns.Templates.ProgressMethod(DoProcessConvert), adxRangeUtils.CellsCount(ExcelApp.Selection as Excel.Range) > 5000, false);
            }
        }

        /// <summary>
        /// Handles the ribbon Convert button with the same version guard. It calls ActivateTaskPane
        /// first, so the trial form can appear before the conversion dialog starts.
        /// </summary>
        private void adxRibbonButtonConvert_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            if (!_userControl)
                return;

            if (adxExcelUtils.Application.appVersion == ExcelVersion.Unknown)
            {
                adxRibbonButton1.Pressed = false;
                adxRibbonButtonConvert.Pressed = false;
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                string ver = asm.GetName().Version.ToString();
                DevExpress.XtraEditors.XtraMessageBox.Show(string.Format(" Sorry, {0} version {1} does not support your Microsoft Office version.\n\r\n\rPlease go to vendorsite.example website to check for updates or email to support@vendorsite.example.", "Measurement Units Converter for Microsoft Excel", ver), "Measurement Units Converter for Microsoft Excel",
                                                           System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            if (ExcelApp.Selection is Excel.Range)
            {
                ActivateTaskPane(true);
                ObroVik.AddIns.Templates.ProgressForm.DialogExecuteThread(new ObroVik.AddIns.Templates.ProgressMethod(DoProcessConvert), adxRangeUtils.CellsCount(ExcelApp.Selection as Excel.Range) > 5000, true);
            }
        }

        /// <summary>
        /// Reapplies the skin whenever Office's color scheme changes, using the same mapping as at
        /// initialization.
        /// </summary>
        private void AddinModule_OfficeColorSchemeChanged(object sender, OfficeColorScheme theme)
        {
            ChangeSkinStyle(theme);
        }
    }
}
