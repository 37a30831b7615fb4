using System.Windows.Forms;
using System.ComponentModel;
using EvroRia.Common;
using EvroRia.Adr.Stage;

namespace EvroRia.Adr.Stage
{
    partial class UIClass
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

    }
}
