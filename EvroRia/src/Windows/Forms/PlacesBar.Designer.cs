namespace EvroRia.Windows.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;
    using Interfaces;
    using ContentAlignment = System.Drawing.ContentAlignment;

    public sealed partial class PlacesBar : UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer scrollUpTimer;
        private System.Windows.Forms.Timer scrollDownTimer;
        private MenuItem selectMenu;
        private MenuItem gotoMenu;
        private MenuItem noplacesMenu;
        private MenuItem separator2Menu;
        private MenuItem scrollupMenu;
        private MenuItem scrolldownMenu;
        private MenuItem homeMenu;
        private MenuItem endMenu;
        private MenuItem textOnlyMenu;
        private MenuItem imagesOnlyMenu;
        private MenuItem bothMenu;
        private MenuItem horizontalMenu;
        private MenuItem verticalMenu;

        [Browsable(false)]
        public System.Collections.Generic.IList<IPlace> Places
        {
            get
            {
                return this.placesWrapper;
            }
        }

        private int NumberOfVisiblePlaces
        {
            get
            {
                int numberOfPlaces = 0;

                if (this.placeButtons.Count > (int)PlacePositions.FirstPlace)
                {
                    numberOfPlaces = this.placeButtons.Count - this.startIndex;

                    if (numberOfPlaces > this.numberOfPlacePositions)
                    {
                        numberOfPlaces = this.numberOfPlacePositions;
                    }
                }

                return numberOfPlaces;
            }
        }

        private int LastVisiblePlaceIndex
        {
            get
            {
                if (this.startIndex >= 0)
                {
                    return this.startIndex + this.NumberOfVisiblePlaces - 1;
                }

                return -1;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectedIndex
        {
            get
            {
                if (this.selectedIndex >= (int)PlacePositions.FirstPlace)
                {
                    return this.selectedIndex - (int)PlacePositions.FirstPlace;
                }

                return -1;
            }

            set
            {
                this.SelectPlace(value);
            }
        }

        [Browsable(false)]
        public int IdealWidth
        {
            get
            {
                return this.idealWidth;
            }
        }

        public static int BorderThickness
        {
            get
            {
                int border = SystemInformation.Border3DSize.Width;

                if (VisualStyleRenderer.IsSupported &&
                    VisualStyleRenderer.IsElementDefined(VisualStyleElement.TextBox.TextEdit.Normal))
                {
                    VisualStyleRenderer renderer = new VisualStyleRenderer(VisualStyleElement.TextBox.TextEdit.Normal);
                    border = renderer.GetInteger(IntegerProperty.BorderSize);
                }

                return border;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        [DefaultValue(0)]
        public Color WatermarkForeColor
        {
            get
            {
                return this.watermarkForeColor;
            }

            set
            {
                if (this.watermarkForeColor != value)
                {
                    this.watermarkForeColor = value;
                    this.MarkLayoutDirty();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        [DefaultValue(16777215)]
        public Color WatermarkBackColor
        {
            get
            {
                return this.watermarkBackColor;
            }

            set
            {
                if (this.watermarkBackColor != value)
                {
                    this.watermarkBackColor = value;
                    this.MarkLayoutDirty();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        [DefaultValue(null)]
        public Image Watermark
        {
            get
            {
                return this.watermark;
            }

            set
            {
                if (this.watermark != value)
                {
                    this.watermark = value;
                    this.MarkLayoutDirty();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        [DefaultValue(ContentAlignment.BottomRight)]
        public ContentAlignment WatermarkAlignment
        {
            get
            {
                return this.watermarkAlignment;
            }

            set
            {
                if (this.watermarkAlignment != value)
                {
                    this.watermarkAlignment = value;
                    this.MarkLayoutDirty();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        [DefaultValue(ViewTypes.TextAndImages)]
        public ViewTypes View
        {
            get
            {
                return this.viewType;
            }

            set
            {
                if (this.viewType != value)
                {
                    if (value == ViewTypes.None)
                    {
                        throw new ArgumentException("Invalid view type.", "value");
                    }

                    this.viewType = value;
                    this.MarkLayoutDirty();
                }
            }
        }

        private ViewTypes EffectiveView
        {
            get
            {
                if ((this.viewType == ViewTypes.TextAndImages) && (this.buttonsRectangle.Width <= TextDisappearWidth))
                {
                    return ViewTypes.Images;
                }

                return this.viewType;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        [DefaultValue(ButtonLayout.ImageBeforeText)]
        public ButtonLayout ButtonTextImageLayout
        {
            get
            {
                return this.buttonTextImageLayout;
            }

            set
            {
                if (this.buttonTextImageLayout != value)
                {
                    this.buttonTextImageLayout = value;
                    this.MarkLayoutDirty();
                }
            }
        }

        [Category("Behavior")]
        [Description("Occurs when a place other than the selected place has been clicked.")]
        [Browsable(true)]
        public event EventHandler<PlacesBarCancelEventArgs> SelectionChanging;

        [Browsable(true)]
        [Category("Behavior")]
        [Description("Occurs when the place selection has changed.")]
        public event EventHandler<PlacesBarEventArgs> SelectionChange;

        [Category("Behavior")]
        [Browsable(true)]
        [Description("Occurs when the currently selected place is clicked.")]
        public event EventHandler<PlacesBarEventArgs> SelectionClick;

        private void OnSelectionChanging(PlacesBarCancelEventArgs e)
        {
            if (this.SelectionChanging != null)
            {
                this.SelectionChanging(this, e);
            }
        }

        private void OnSelectionChanged(PlacesBarEventArgs e)
        {
            if (this.SelectionChange != null)
            {
                this.SelectionChange(this, e);
            }
        }

        private void OnSelectionClicked(PlacesBarEventArgs e)
        {
            if (this.SelectionClick != null)
            {
                this.SelectionClick(this, e);
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            MenuItem separator1Menu;
            System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(PlacesBar));
            MenuItem scrollMenu = new MenuItem();
            this.scrollupMenu = new MenuItem();
            this.scrolldownMenu = new MenuItem();
            MenuItem scrollMenuSeparator;
            this.homeMenu = new MenuItem();
            this.endMenu = new MenuItem();
            MenuItem viewMenu = new MenuItem();
            this.textOnlyMenu = new MenuItem();
            this.imagesOnlyMenu = new MenuItem();
            this.bothMenu = new MenuItem();
            MenuItem viewMenuSeparator;
            this.scrollUpTimer = new System.Windows.Forms.Timer(this.components);
            this.scrollDownTimer = new System.Windows.Forms.Timer(this.components);
            this.buttonTooltips = new ToolTip(this.components);
            this.contextMenu = new ContextMenu();
            this.selectMenu = new MenuItem();
            this.gotoMenu = new MenuItem();
            this.noplacesMenu = new MenuItem();
            this.separator2Menu = new MenuItem();
            this.horizontalMenu = new MenuItem();
            this.verticalMenu = new MenuItem();
            this.SuspendLayout();

            // 
            // separator1Menu
            // 
            separator1Menu = new MenuItem();
            separator1Menu.Index = 1;
            resources.ApplyResources(separator1Menu, "separator1Menu");
            
            // 
            // scrollMenu
            // 
            scrollMenu.Index = 3;
            scrollMenu.MenuItems.AddRange(new MenuItem[] {
            this.scrollupMenu,
            this.scrolldownMenu,
            scrollMenuSeparator = new MenuItem(),
            this.homeMenu,
            this.endMenu});
            resources.ApplyResources(scrollMenu, "scrollMenu");

            // 
            // scrollupMenu
            // 
            this.scrollupMenu.Index = 0;
            resources.ApplyResources(this.scrollupMenu, "scrollupMenu");
            this.scrollupMenu.Click += new System.EventHandler(this.OnClickScrollUp);

            // 
            // scrolldownMenu
            // 
            this.scrolldownMenu.Index = 1;
            resources.ApplyResources(this.scrolldownMenu, "scrolldownMenu");
            this.scrolldownMenu.Click += new System.EventHandler(this.OnClickScrollDown);

            // 
            // scrollMenuSeparator
            // 
            scrollMenuSeparator.Index = 2;
            resources.ApplyResources(scrollMenuSeparator, "scrollMenuSeparator");
        
            // 
            // homeMenu
            // 
            this.homeMenu.Index = 3;
            resources.ApplyResources(this.homeMenu, "homeMenu");
            this.homeMenu.Click += new System.EventHandler(this.OnClickHome);
            
            // 
            // endMenu
            // 
            this.endMenu.Index = 4;
            resources.ApplyResources(this.endMenu, "endMenu");
            this.endMenu.Click += new System.EventHandler(this.OnClickEnd);

            // 
            // viewMenu
            // 
            viewMenu.Index = 5;
            viewMenu.MenuItems.AddRange(new MenuItem[] {
            this.textOnlyMenu,
            this.imagesOnlyMenu,
            this.bothMenu,
            viewMenuSeparator = new MenuItem(),
            this.horizontalMenu,
            this.verticalMenu});
            resources.ApplyResources(viewMenu, "viewMenu");

            // 
            // textOnlyMenu
            // 
            this.textOnlyMenu.Index = 0;
            this.textOnlyMenu.RadioCheck = true;
            resources.ApplyResources(this.textOnlyMenu, "textOnlyMenu");
            this.textOnlyMenu.Click += new System.EventHandler(this.OnClickTextOnly);

            // 
            // imagesOnlyMenu
            // 
            this.imagesOnlyMenu.Index = 1;
            this.imagesOnlyMenu.RadioCheck = true;
            resources.ApplyResources(this.imagesOnlyMenu, "imagesOnlyMenu");
            this.imagesOnlyMenu.Click += new System.EventHandler(this.OnClickImagesOnly);
          
            // 
            // bothMenu
            // 
            this.bothMenu.Index = 2;
            this.bothMenu.RadioCheck = true;
            resources.ApplyResources(this.bothMenu, "bothMenu");
            this.bothMenu.Click += new System.EventHandler(this.OnClickBoth);

            // 
            // viewMenuSeparator
            // 
            viewMenuSeparator.Index = 3;
            resources.ApplyResources(viewMenuSeparator, "viewMenuSeparator");
       
            // 
            // scrollUpTimer
            // 
            this.scrollUpTimer.Tick += new System.EventHandler(this.scrollUpTimer_Tick);

            // 
            // scrollDownTimer
            // 
            this.scrollDownTimer.Tick += new System.EventHandler(this.scrollDownTimer_Tick);

            // 
            // buttonTooltips
            // 
            this.buttonTooltips.Active = false;
            this.buttonTooltips.AutomaticDelay = 0;
            // Shown at once but kept up the default five seconds: Mono's timer refuses the 0 this leaves.
            this.buttonTooltips.AutoPopDelay = 5000;
            this.buttonTooltips.ShowAlways = true;
            
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new MenuItem[] {
            this.selectMenu,
            separator1Menu,
            this.gotoMenu,
            scrollMenu,
            this.separator2Menu,
            viewMenu});
            this.contextMenu.Popup += new System.EventHandler(this.OnPopupContextMenu);
         
            // 
            // selectMenu
            // 
            this.selectMenu.Index = 0;
            resources.ApplyResources(this.selectMenu, "selectMenu");
            this.selectMenu.Click += new System.EventHandler(this.OnSelectClick);
          
            // 
            // gotoMenu
            // 
            this.gotoMenu.Index = 2;
            this.gotoMenu.MenuItems.AddRange(new MenuItem[] {
            this.noplacesMenu});
            resources.ApplyResources(this.gotoMenu, "gotoMenu");
          
            // 
            // noplacesMenu
            // 
            resources.ApplyResources(this.noplacesMenu, "noplacesMenu");
            this.noplacesMenu.Index = 0;
            
            // 
            // separator2Menu
            // 
            this.separator2Menu.Index = 4;
            resources.ApplyResources(this.separator2Menu, "separator2Menu");
           
            // 
            // horizontalMenu
            // 
            this.horizontalMenu.Index = 4;
            this.horizontalMenu.RadioCheck = true;
            resources.ApplyResources(this.horizontalMenu, "horizontalMenu");
            this.horizontalMenu.Click += new System.EventHandler(this.OnClickHorizontal);
          
            // 
            // verticalMenu
            // 
            this.verticalMenu.Index = 5;
            this.verticalMenu.RadioCheck = true;
            resources.ApplyResources(this.verticalMenu, "verticalMenu");
            this.verticalMenu.Click += new System.EventHandler(this.OnClickVertical);
   
            // 
            // PlacesBar
            // 
            this.ContextMenu = this.contextMenu;
            this.Name = "PlacesBar";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (null != this.components))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
