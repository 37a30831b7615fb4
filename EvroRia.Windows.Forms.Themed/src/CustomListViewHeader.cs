/*
 * A design-time header component that holds a display text and a width and raises ItemChanged
 * whenever either one is assigned. It is kept out of the toolbox and off the design surface, and
 * CustomListViewHeaderTypeConverter serializes it as a parameterless constructor call.
 */
namespace EvroRia.Windows.Forms.Themed
{
    using System;
    using System.ComponentModel;

    [DefaultProperty("Text")]
    [TypeConverter(typeof(CustomListViewHeaderTypeConverter))]
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    public class CustomListViewHeader : Component
    {
        #region Event handling
        /// <summary>
        /// CustomListViewHeaderCollection subscribes here to pass header edits on as its own
        /// ItemValueChanged.
        /// </summary>
        public event EventHandler ItemChanged;

        private void OnItemChanged()
        {
            if (this.ItemChanged != null)
            {
                this.ItemChanged(this, new EventArgs());
            }
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// This must stay equal to the DefaultValue on Width, or the designer misjudges whether the
        /// value needs serializing or resetting.
        /// </summary>
        private double width = 0.2;
        private string text = string.Empty;
        #endregion

		#region Properties
		[DefaultValue(0.2)]
		[Localizable(true)]
		public double Width
		{
			get { return this.width; }
			set 
			{
				// There is no equality check, so assigning the current value still raises
				// ItemChanged.
				this.width = value; 
				this.OnItemChanged(); 
			}
		}

		[Localizable(true)]
		public string Text
		{
			get { return this.text; }
			set 
			{
				this.text = value; 
				this.OnItemChanged(); 
			}
		}
		#endregion
	}
}
