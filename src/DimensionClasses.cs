using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace ObroVik.AddIns.ValuesConverter
{
    #region DimensionClasses

    /// <summary>
    /// The unit catalogue: one class for each XML file in the Data folder of the add-in.
    /// </summary>
    internal class DimensionClasses
    {
        private readonly List<DimensionClass> classes = new List<DimensionClass>();

        internal DimensionClasses()
        {
            string[] files = Directory.GetFiles(Path.Combine(Consts.ProductDirectory, "Data"), "*.xml");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
                classes.Add(new DimensionClass(new DimXml(file)));
        }

        internal int Count
        {
            get { return classes.Count; }
        }

        internal DimensionClass this[int AIndex]
        {
            get { return classes[AIndex]; }
        }

        internal DimensionUnits GetUnitsByName(string AMeasurement)
        {
            foreach (DimensionClass dimensionClass in classes)
            {
                foreach (DimensionUnits units in dimensionClass.DimXml.Collection)
                {
                    if (units._Type == AMeasurement)
                        return units;
                }
            }
            return null;
        }
    }

    internal class DimensionClass
    {
        internal readonly DimXml DimXml;

        internal DimensionClass(DimXml ADimXml)
        {
            DimXml = ADimXml;
        }
    }

    #endregion

    #region DimXml

    /// <summary>
    /// One catalogue file: its measurements, and the units chosen for them, which SaveCollection
    /// writes back.
    /// </summary>
    internal class DimXml
    {
        private readonly string fileName;
        private readonly XmlDocument document = new XmlDocument();
        internal readonly List<DimensionUnits> Collection = new List<DimensionUnits>();

        internal DimXml(string AFileName)
        {
            fileName = AFileName;
            document.Load(fileName);
            foreach (XmlElement element in document.DocumentElement.SelectNodes("Units"))
                Collection.Add(new DimensionUnits(this, element));
        }

        internal bool Visible
        {
            get { return XmlConvert.ToBoolean(document.DocumentElement.GetAttribute("Visible")); }
        }

        internal void SaveCollection()
        {
            document.Save(fileName);
        }
    }

    #endregion

    #region DimensionUnits

    /// <summary>
    /// One measurement, such as Length, with its units and the From and To units chosen for it.
    /// </summary>
    internal class DimensionUnits
    {
        private readonly XmlElement element;
        private readonly List<DimensionUnit> units = new List<DimensionUnit>();
        internal readonly DimXml _XmlOwner;

        internal DimensionUnits(DimXml AOwner, XmlElement AElement)
        {
            _XmlOwner = AOwner;
            element = AElement;
            foreach (XmlElement unit in AElement.SelectNodes("Unit"))
                units.Add(new DimensionUnit(this, unit));
        }

        internal string _Type
        {
            get { return element.GetAttribute("Type"); }
        }

        internal bool Visible
        {
            get { return XmlConvert.ToBoolean(element.GetAttribute("Visible")); }
        }

        internal int Count
        {
            get { return units.Count; }
        }

        internal DimensionUnit this[int AIndex]
        {
            get { return units[AIndex]; }
        }

        internal string _ConvertFromUnit
        {
            get { return element.GetAttribute("From"); }
            set { element.SetAttribute("From", value); }
        }

        internal string _ConvertToUnit
        {
            get { return element.GetAttribute("To"); }
            set { element.SetAttribute("To", value); }
        }

        /// <summary>
        /// The unit named AText, either by its name alone or by its caption with the system, as in
        /// "Gallon (UK)"; null when none matches.
        /// </summary>
        internal DimensionUnit GetUnitByName(string AText)
        {
            foreach (DimensionUnit unit in units)
            {
                if (unit._Name == AText || unit._Name + Consts.classDelimiterStart + unit._System + Consts.classDelimiterEnd == AText)
                    return unit;
            }
            return null;
        }
    }

    #endregion

    #region DimensionUnit

    /// <summary>
    /// A unit: Factor is the measurement's base units in one of it, Offset is added after the
    /// factor where the scale has one (temperature).
    /// </summary>
    internal class DimensionUnit
    {
        private readonly DimensionUnits owner;
        private readonly double factor;
        private readonly double offset;
        internal readonly string _Name;
        internal readonly string _System;

        internal DimensionUnit(DimensionUnits AOwner, XmlElement AElement)
        {
            owner = AOwner;
            _Name = AElement.GetAttribute("Name");
            _System = AElement.GetAttribute("System");
            factor = double.Parse(AElement.GetAttribute("Factor"), CultureInfo.InvariantCulture);
            if (AElement.HasAttribute("Offset"))
                offset = double.Parse(AElement.GetAttribute("Offset"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A number converted from the unit named AFromText into this one, through the base unit;
        /// anything else, or a unit name the measurement does not know, comes back as it is.
        /// </summary>
        internal object ConvertFrom(object AValue, string AFromText)
        {
            DimensionUnit fromUnit = owner.GetUnitByName(AFromText);
            if (!(AValue is double) || fromUnit == null)
                return AValue;

            return ((double)AValue * fromUnit.factor + fromUnit.offset - offset) / factor;
        }
    }

    #endregion
}
