using System;
using System.Windows.Forms;
using ObroVik.XL;

namespace ObroVik.AddIns.ValuesConverter
{
    /// <summary>
    /// The Units Converter task pane: the selection's address, the active cell's value in the
    /// current From unit, and that value converted to the current To unit.
    /// </summary>
    public class ValuesConverterCombo : ADXExcelTaskPane
    {
        private readonly Label lblAddress = new Label();
        private readonly Label lblValue = new Label();
        private readonly Label lblConverted = new Label();
        internal object _CurrentValue;

        public ValuesConverterCombo()
        {
            Text = "Units Converter";
            foreach (Label label in new Label[] { lblConverted, lblValue, lblAddress })
            {
                label.Dock = DockStyle.Top;
                Controls.Add(label);
            }
        }

        internal string UsedRangeAddress
        {
            get { return lblAddress.Text; }
            set { lblAddress.Text = value; }
        }

        // Converts _CurrentValue with the add-in's current measurement and units.
        internal void RecalculateValues()
        {
            AddinModule module = AddinModule.CurrentInstance;
            string measurement = module.Reg.ActiveMeasurement;
            DimensionUnits units = module.RootCollection.GetUnitsByName(measurement);
            if (units == null)
                return;

            lblValue.Text = _CurrentValue + " " + units._ConvertFromUnit;
            lblConverted.Text = module.RecalculateValue(_CurrentValue, measurement, units._ConvertFromUnit, units._ConvertToUnit) + " " + units._ConvertToUnit;
        }

        // The launch buttons show whether the pane is open, and the next start brings it back.
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            AddinModule.CurrentInstance.ChangeButtonsState(Visible);
            AddinModule.CurrentInstance.Reg.PanelVisible = Visible;
        }
    }
}
