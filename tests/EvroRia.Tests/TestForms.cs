using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using EvroRia.Common;

namespace EvroRia.Tests
{
    /// <summary>What the tests of forms and editors share: message pumping, finding a control, a property grid's editor service.</summary>
    internal static class TestForms
    {
        /// <summary>Processes window messages until done holds, for ten seconds at most.</summary>
        public static bool Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            return done();
        }

        public static T Find<T>(Control parent) where T : Control
        {
            return parent.Controls.OfType<T>().FirstOrDefault() ?? parent.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
        }

        /// <summary>Every control within parent, at any depth.</summary>
        public static IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Controls(child)));
        }

        /// <summary>
        /// Answers, once, the last window that appears with the title, as the user does; disposing the timer stops the
        /// waiting.
        /// </summary>
        public static System.Windows.Forms.Timer Answering(string title, Action<Form> answer)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form window = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Text == title);
                if (window != null)
                {
                    timer.Stop();
                    answer(window);
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Runs action while closing every message box it shows (Mono's), or pressing its button named press, and gives
        /// their texts.
        /// </summary>
        public static List<string> DismissingMessageBoxes(Action action, string press = null)
        {
            List<string> texts = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 50;
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box));
                        Button button = box.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", string.Empty) == press);
                        if (button != null)
                        {
                            button.PerformClick();
                        }
                        else
                        {
                            box.Close();
                        }
                    }
                };
                timer.Start();
                action();
            }

            return texts;
        }

        /// <summary>Closes the connections and deletes the recording they started.</summary>
        public static void CloseConnections()
        {
            SapiManager manager = SapiManager.GlobalInstance;
            manager.CloseAllConnections();
            if (manager.CurrentLogFileInformation.LogFilePath.Length > 0)
            {
                File.Delete(manager.CurrentLogFileInformation.LogFilePath);
            }
        }
    }

    /// <summary>
    /// The property grid's side of a UITypeEditor: the property edited and the editor service, whose dialog the
    /// test answers instead of the user.
    /// </summary>
    internal sealed class EditorService : IWindowsFormsEditorService, IServiceProvider, ITypeDescriptorContext
    {
        private readonly Func<Form, DialogResult> answer;

        private readonly Action<Control> dropDown;

        public EditorService(object instance, string property, Func<Form, DialogResult> answer, Action<Control> dropDown = null)
        {
            Instance = instance;
            PropertyDescriptor = TypeDescriptor.GetProperties(instance)[property];
            this.answer = answer;
            this.dropDown = dropDown;
        }

        public object Instance { get; private set; }

        public PropertyDescriptor PropertyDescriptor { get; private set; }

        public IContainer Container
        {
            get { return null; }
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IWindowsFormsEditorService) ? this : null;
        }

        public DialogResult ShowDialog(Form dialog)
        {
            return answer(dialog);
        }

        public void CloseDropDown()
        {
        }

        /// <summary>The user's part in the drop-down, done before it closes.</summary>
        public void DropDownControl(Control control)
        {
            if (dropDown != null)
            {
                dropDown(control);
            }
        }

        public bool OnComponentChanging()
        {
            return true;
        }

        public void OnComponentChanged()
        {
        }
    }
}
