using System;
using System.Globalization;
using System.Windows.Forms;

using EvroRia.UnitConversion;

using SapiLayer1;

namespace EvroRia.Common
{
  /// <summary>
  /// This object is the model part the dataview's Model-View race.
  /// </summary>
  public class EnvironmentDataItem
  {
    private ListViewItem.ListViewSubItem valueSubItem = null;
    private ListViewItem.ListViewSubItem unitsSubItem = null;
    private EnvironmentData environmentData;
    private Conversion conversion;

    #region Properties
    /// <summary>
    /// Gets the FaultCode element that contains this environment data item, or
    /// null if no fault code contains this item.
    /// </summary>
    public FaultCode FaultCode
    {
      get { return environmentData.FaultCodeIncident.FaultCode; }
    }
    #endregion

    /// <summary>
    /// unitsSubItem may be null, and then only the value column is kept up to date. The converter's
    /// event handler holds a reference to this item for as long as it stays registered.
    /// </summary>
    public EnvironmentDataItem(EnvironmentData environmentData, ListViewItem.ListViewSubItem valueSubItem,
      ListViewItem.ListViewSubItem unitsSubItem)
    {
        if (environmentData == null)
        {
            throw new ArgumentNullException("environmentData", "Cannot construct from a null EnvironmentData.");
        }
      if (valueSubItem == null)
      {
        throw new ArgumentNullException("valueSubItem", "Cannot construct from a null ListViewSubItem.");
      }
      
      this.environmentData = environmentData;
      // May be null when the units have no conversion; UpdateSubItems then shows the raw unit
      // text.
      this.conversion = Converter.GlobalInstance.GetConversion(environmentData.Units);
      this.valueSubItem = valueSubItem;
      this.unitsSubItem = unitsSubItem;

      // Register for updates
      Converter.GlobalInstance.UnitsSelectionChanged += new System.EventHandler(OnConversionChanged);

      // Populate the sub items.
      UpdateSubItems();
    }

    // When the user changes the unit's selection we need to update the number
    // and unit strings
    private void OnConversionChanged(object sender, EventArgs e)
    {
      // Get the new conversion
      conversion = Converter.GlobalInstance.GetConversion(environmentData.Units);

      // Update the sub items.
      UpdateSubItems();
    }

    // This will update the subItem's text fields, making sure to correctly 
    // handle missing or invalid units.
    private void UpdateSubItems()
    {
      // The value is always rewritten in the current culture, even when there are no units.
      valueSubItem.Text = Converter.ConvertToString(
        CultureInfo.CurrentCulture,
        environmentData.Value,
        environmentData.Units,
        environmentData.Precision);

      // The units column takes the first of three: the converted unit, then the raw unit, then an
      // empty string when there are no units.
      if (unitsSubItem != null)
      {
        if (environmentData.Units != null)
        {
          if (conversion != null)
          {
            unitsSubItem.Text = conversion.OutputUnit;
          }
          else
          {
            unitsSubItem.Text = environmentData.Units;
          }
        }
        else
        {
          unitsSubItem.Text = string.Empty;
        }
      }
    }
  }
}
