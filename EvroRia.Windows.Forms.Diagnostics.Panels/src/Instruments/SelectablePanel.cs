/*
 * A scrollable panel that can take keyboard focus, so a click or the Tab key focuses it and the
 * arrow and page keys scroll its contents. The arrows are claimed as input keys so they reach
 * OnKeyDown, which moves the scroll position by a tenth or a whole client size and clamps it at
 * zero.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class SelectablePanel : Panel
    {
        private System.ComponentModel.IContainer components;

        public SelectablePanel()
        {
            // Selectable together with TabStop lets the panel receive focus; without them it would
            // never get key events.
            SetStyle(ControlStyles.Selectable, true);            
            TabStop = true;            
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        
        protected override void OnMouseDown(MouseEventArgs e) 
        {
           // Focusing on click makes the next key press scroll this panel instead of the control
           // that had focus before.
           this.Focus();        
           base.OnMouseDown(e);
        }        

        /// <summary>
        /// Marks the four arrows as input keys; otherwise the form uses them to move focus between
        /// controls, and OnKeyDown never sees them.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Up ||
                keyData == Keys.Down) 
            {
                return true;
            }

            if (keyData == Keys.Left ||
                keyData == Keys.Right) 
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }
        
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // AutoScrollPosition reads back as negative offsets but is set with positive ones,
            // hence Math.Abs. With a client height of 300, Up or Down moves 30 pixels and PageUp
            // or PageDown moves 300.
            Point scrollPos = new Point(Math.Abs(AutoScrollPosition.X), Math.Abs(AutoScrollPosition.Y));

            // KeyData includes modifiers, so Shift+Down matches no case and only writes the
            // current position back.
            switch (e.KeyData) 
            {
               case Keys.Up:
                  scrollPos.Y -= ClientSize.Height/10;
                  break;

               case Keys.Down:
                  scrollPos.Y += ClientSize.Height/10;
                  break;

               case Keys.PageUp:
                  scrollPos.Y -= ClientSize.Height;
                  break;

               case Keys.PageDown:
                  scrollPos.Y += ClientSize.Height;
                  break;

               case Keys.Left:
                  scrollPos.X -= ClientSize.Width/10;
                  break;

               case Keys.Right:
                    scrollPos.X += ClientSize.Width/10;
                  break;
            }
            
            // A negative target, such as pressing Up at the top, becomes 0.
            if (scrollPos.X < 0) {
                  scrollPos.X = 0;
            }
            if (scrollPos.Y < 0) {
                  scrollPos.Y = 0;
            }
            AutoScrollPosition = scrollPos;
            base.OnKeyDown(e);         
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only the designer container is released, and only on a Dispose call, not from the
            // finalizer.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        
        #region Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
