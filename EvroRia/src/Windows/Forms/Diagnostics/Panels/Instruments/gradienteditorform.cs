/*
 * A dialog that edits a copy of a Gradient. A Gradient is a list of cells, each with a lower
 * boundary, a ValueState and display text. The constructor copies the gradient and calls
 * UpdateChoicesFromGradient, which looks for choices through an offline SAPI channel and so
 * decides whether the choice grid or the numeric range panel is shown. BuildList then fills the
 * visible grid from the cells, in reverse order, and stores each cell's index in the row Tag. The
 * cell-edit handlers write user changes back to the gradient through that Tag, and the Gradient
 * property exposes the edited copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
	public class GradientEditorForm : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStripButton toolStripButtonAdd;
		private System.Windows.Forms.ToolStripButton toolStripButtonRemove;
		private System.Windows.Forms.DataGridView dataGridViewChoiceEdit;
		private System.Windows.Forms.DataGridView dataGridViewValueEdit;
		private System.Windows.Forms.Panel panelValueEdit;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelUnits;
        private System.Windows.Forms.Label labelUnits;
        private System.Windows.Forms.ComboBox comboBoxUnits;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnGreaterThan;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnLessThan;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnValueState;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnValueDisplayText;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnChoice;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnChoiceState;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnChoiceDisplayText;
		/// <summary>
		/// Working copy that every handler edits; in choice mode UpdateChoicesFromGradient replaces
		/// it with a cell list rebuilt from the choices.
		/// </summary>
		private Gradient gradient;
		// If gradient is based on an instrument, ECU information, parameter, or service output,
		// this variable holds a valid collection of choices
		private SapiLayer1.ChoiceCollection choices;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Builds both grids and the units panel; which of the two editors is visible is decided
		/// later, by UpdateChoicesFromGradient.
		/// </summary>
		private void InitializeComponent()
		{
            System.Windows.Forms.Button buttonCancel;
            System.Windows.Forms.Button buttonOK;
            System.Windows.Forms.ToolStrip toolStrip;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GradientEditorForm));
            this.toolStripButtonAdd = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRemove = new System.Windows.Forms.ToolStripButton();
            this.panelValueEdit = new System.Windows.Forms.Panel();
            this.dataGridViewValueEdit = new System.Windows.Forms.DataGridView();
            this.tableLayoutPanelUnits = new System.Windows.Forms.TableLayoutPanel();
            this.labelUnits = new System.Windows.Forms.Label();
            this.comboBoxUnits = new System.Windows.Forms.ComboBox();
            this.dataGridViewChoiceEdit = new System.Windows.Forms.DataGridView();
            this.columnGreaterThan = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnLessThan = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnValueState = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnValueDisplayText = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnChoice = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnChoiceState = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnChoiceDisplayText = new System.Windows.Forms.DataGridViewTextBoxColumn();
            buttonCancel = new System.Windows.Forms.Button();
            buttonOK = new System.Windows.Forms.Button();
            toolStrip = new System.Windows.Forms.ToolStrip();
            toolStrip.SuspendLayout();
            this.panelValueEdit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewValueEdit)).BeginInit();
            this.tableLayoutPanelUnits.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewChoiceEdit)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            resources.ApplyResources(buttonCancel, "buttonCancel");
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Name = "buttonCancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            resources.ApplyResources(buttonOK, "buttonOK");
            buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOK.Name = "buttonOK";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // toolStrip
            // 
            toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonAdd,
            this.toolStripButtonRemove});
            resources.ApplyResources(toolStrip, "toolStrip");
            toolStrip.Name = "toolStrip";
            toolStrip.Stretch = true;
            // 
            // toolStripButtonAdd
            // 
            resources.ApplyResources(this.toolStripButtonAdd, "toolStripButtonAdd");
            this.toolStripButtonAdd.Image = global::EvroRia.Common.Properties.Resources.add;
            this.toolStripButtonAdd.Name = "toolStripButtonAdd";
            this.toolStripButtonAdd.Click += new System.EventHandler(this.OnClickAdd);
            // 
            // toolStripButtonRemove
            // 
            resources.ApplyResources(this.toolStripButtonRemove, "toolStripButtonRemove");
            this.toolStripButtonRemove.Image = global::EvroRia.Common.Properties.Resources.remove;
            this.toolStripButtonRemove.Name = "toolStripButtonRemove";
            this.toolStripButtonRemove.Click += new System.EventHandler(this.OnClickRemove);
            // 
            // panelValueEdit
            // 
            resources.ApplyResources(this.panelValueEdit, "panelValueEdit");
            this.panelValueEdit.Controls.Add(this.dataGridViewValueEdit);
            this.panelValueEdit.Controls.Add(toolStrip);
            this.panelValueEdit.Controls.Add(this.tableLayoutPanelUnits);
            this.panelValueEdit.Name = "panelValueEdit";
            // 
            // dataGridViewValueEdit
            // 
            this.dataGridViewValueEdit.AllowUserToAddRows = false;
            this.dataGridViewValueEdit.AllowUserToDeleteRows = false;
            this.dataGridViewValueEdit.AllowUserToResizeRows = false;
            this.dataGridViewValueEdit.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewValueEdit.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewValueEdit.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnGreaterThan,
            this.columnLessThan,
            this.columnValueState,
            this.columnValueDisplayText});
            resources.ApplyResources(this.dataGridViewValueEdit, "dataGridViewValueEdit");
            this.dataGridViewValueEdit.MultiSelect = false;
            this.dataGridViewValueEdit.Name = "dataGridViewValueEdit";
            this.dataGridViewValueEdit.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnValueCellEndEdit);
            this.dataGridViewValueEdit.SelectionChanged += new System.EventHandler(this.OnSelectionChanged);
            // 
            // tableLayoutPanelUnits
            // 
            resources.ApplyResources(this.tableLayoutPanelUnits, "tableLayoutPanelUnits");
            this.tableLayoutPanelUnits.Controls.Add(this.labelUnits, 0, 0);
            this.tableLayoutPanelUnits.Controls.Add(this.comboBoxUnits, 1, 0);
            this.tableLayoutPanelUnits.Name = "tableLayoutPanelUnits";
            // 
            // labelUnits
            // 
            resources.ApplyResources(this.labelUnits, "labelUnits");
            this.labelUnits.Name = "labelUnits";
            // 
            // comboBoxUnits
            // 
            this.comboBoxUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxUnits.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxUnits, "comboBoxUnits");
            this.comboBoxUnits.Name = "comboBoxUnits";
            this.comboBoxUnits.SelectedIndexChanged += new System.EventHandler(this.comboBoxUnits_SelectedIndexChanged);
            // 
            // dataGridViewChoiceEdit
            // 
            this.dataGridViewChoiceEdit.AllowUserToAddRows = false;
            this.dataGridViewChoiceEdit.AllowUserToDeleteRows = false;
            this.dataGridViewChoiceEdit.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataGridViewChoiceEdit, "dataGridViewChoiceEdit");
            this.dataGridViewChoiceEdit.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewChoiceEdit.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewChoiceEdit.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnChoice,
            this.columnChoiceState,
            this.columnChoiceDisplayText});
            this.dataGridViewChoiceEdit.MultiSelect = false;
            this.dataGridViewChoiceEdit.Name = "dataGridViewChoiceEdit";
            this.dataGridViewChoiceEdit.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnChoiceCellEndEdit);
            this.dataGridViewChoiceEdit.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.OnDataError);
            // 
            // columnGreaterThan
            // 
            resources.ApplyResources(this.columnGreaterThan, "columnGreaterThan");
            this.columnGreaterThan.Name = "columnGreaterThan";
            this.columnGreaterThan.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // columnLessThan
            // 
            resources.ApplyResources(this.columnLessThan, "columnLessThan");
            this.columnLessThan.Name = "columnLessThan";
            this.columnLessThan.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // columnValueState
            // 
            this.columnValueState.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            resources.ApplyResources(this.columnValueState, "columnValueState");
            this.columnValueState.Name = "columnValueState";
            // 
            // columnValueDisplayText
            // 
            resources.ApplyResources(this.columnValueDisplayText, "columnValueDisplayText");
            this.columnValueDisplayText.Name = "columnValueDisplayText";
            // 
            // columnChoice
            // 
            this.columnChoice.FillWeight = 350F;
            resources.ApplyResources(this.columnChoice, "columnChoice");
            this.columnChoice.Name = "columnChoice";
            this.columnChoice.ReadOnly = true;
            this.columnChoice.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // columnChoiceState
            // 
            resources.ApplyResources(this.columnChoiceState, "columnChoiceState");
            this.columnChoiceState.Name = "columnChoiceState";
            // 
            // columnChoiceDisplayText
            // 
            resources.ApplyResources(this.columnChoiceDisplayText, "columnChoiceDisplayText");
            this.columnChoiceDisplayText.Name = "columnChoiceDisplayText";
            // 
            // GradientEditorForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelValueEdit);
            this.Controls.Add(this.dataGridViewChoiceEdit);
            this.Controls.Add(buttonOK);
            this.Controls.Add(buttonCancel);
            this.Name = "GradientEditorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            toolStrip.ResumeLayout(false);
            toolStrip.PerformLayout();
            this.panelValueEdit.ResumeLayout(false);
            this.panelValueEdit.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewValueEdit)).EndInit();
            this.tableLayoutPanelUnits.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewChoiceEdit)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		public GradientEditorForm(Gradient gradient,
            bool valueState)
		{
			InitializeComponent();

			// Editing a copy means the caller's gradient stays untouched unless it reads the
			// Gradient property afterwards.
			this.gradient = new Gradient(gradient);
			if (this.gradient == null)
			{
				this.gradient = new Gradient();
			}
			// When states are not wanted, the state column and both display-text columns are
			// hidden, leaving only the boundaries or choices.
			if (valueState == false)
			{
				columnValueState.Visible = false;
				columnChoiceDisplayText.Visible = columnValueDisplayText.Visible = false;
			}
			// UpdateChoicesFromGradient must run before BuildList, because it fixes the mode, may
			// replace the gradient and fills the state drop-down items that the rows reference.
			UpdateChoicesFromGradient();
			BuildList();

            // Index 0 is always the default-units entry, and comboBoxUnits_SelectedIndexChanged
            // relies on that position. Setting the selection below raises that handler, which
            // writes Units back into the working copy.
            comboBoxUnits.Items.Add(EvroRia.Common.Properties.Resources.MessageUseCBFDefaultUnits);
            comboBoxUnits.Items.AddRange(EvroRia.UnitConversion.Converter.GlobalInstance.GetAvailableUnits());
            if (!string.IsNullOrEmpty(gradient.Units))
            {
                comboBoxUnits.SelectedItem = gradient.Units;
            }
            else
            {
                comboBoxUnits.SelectedIndex = 0;
            }
		}

	
		public Gradient Gradient
		{
			get { return gradient; }
		}

		/// <summary>
		/// Choice mode needs at least one choice; a non-null but empty collection still leaves the
		/// range editor in use.
		/// </summary>
		private bool EditingChoiceGradient
		{
			get { return choices != null && choices.Count > 0; }
		}

		private bool CanAdd
		{
			get { return (EditingChoiceGradient == false); }
		}

		/// <summary>
		/// Rows are listed highest cell first, so the last grid row is cell 0; that row can never
		/// be removed.
		/// </summary>
		private bool CanRemove
		{
			get { return (EditingChoiceGradient == false) && (dataGridViewValueEdit.SelectedCells.Count >= 1) && (dataGridViewValueEdit.SelectedCells[0].RowIndex != (dataGridViewValueEdit.Rows.Count - 1)); }
		}

		/// <summary>
		/// Tries each distinct diagnosis variant of the qualifier's ECU, opens an offline channel
		/// for it, and reads choices from the matching instrument, ECU info, parameter or first
		/// service output. It then switches the form to choice or value mode.
		/// </summary>
		private void UpdateChoicesFromGradient()
		{
			EvroRia.Common.Qualifier qualifier = gradient.Qualifier;
			if ((qualifier.IsValid == true) &&
				(EvroRia.Common.SapiManager.GlobalInstance != null) &&
				(EvroRia.Common.SapiManager.GlobalInstance.Sapi != null))
			{
				SapiLayer1.Sapi sapi = EvroRia.Common.SapiManager.GlobalInstance.Sapi;
				EvroRia.Common.Qualifier temp = gradient.Qualifier;

				IDictionary<String, SapiLayer1.DiagnosisVariant> currentDiagnosisVariants = EvroRia.Common.SapiManager.GetCurrentDiagnosisVariants(temp.Ecu);
				if (currentDiagnosisVariants != null)
				{
					List<SapiLayer1.DiagnosisVariant> diagnosisVariantList = new List<SapiLayer1.DiagnosisVariant>();
					foreach (SapiLayer1.DiagnosisVariant diagnosisVariant in currentDiagnosisVariants.Values)
					{
						if (diagnosisVariantList.Contains(diagnosisVariant) == false)
						{
							diagnosisVariantList.Add(diagnosisVariant);

							SapiLayer1.Channel channel = EvroRia.Common.SapiManager.GlobalInstance.OpenOfflineConnection(diagnosisVariant);
							if (channel != null)
							{
								qualifier = gradient.Qualifier;
								switch (qualifier.Type)
								{
									case EvroRia.Common.QualifierTypes.Instrument:
										SapiLayer1.Instrument instrument = channel.Instruments[gradient.Qualifier.Name];
										if (instrument != null)
										{
											choices = instrument.Choices;
										}
										break;
									case EvroRia.Common.QualifierTypes.EcuInformation:
										SapiLayer1.EcuInfo ecuInfo = channel.EcuInfos[gradient.Qualifier.Name];
										if (ecuInfo != null)
										{
											choices = ecuInfo.Choices;
										}
										break;
									case EvroRia.Common.QualifierTypes.Parameter:
										SapiLayer1.Parameter parameter = channel.Parameters[gradient.Qualifier.Name];
										if (parameter != null)
										{
											choices = parameter.Choices;
										}
										break;
									case EvroRia.Common.QualifierTypes.ServiceRoutineOutput:
										SapiLayer1.Service service = channel.Services[gradient.Qualifier.Name];
										if (service != null)
										{
											choices = (service.OutputValues != null && service.OutputValues.Count > 0) ? service.OutputValues[0].Choices : null;
										}
										break;
								}
							}
							// The first variant that yields a choice collection wins, even if that
							// collection is empty.
							if (choices != null)
							{
								break;
							}
						}
					}
				}
			}

			if (EditingChoiceGradient == true)
			{
				panelValueEdit.Visible = false;
				dataGridViewChoiceEdit.Visible = true;

				// The cells are rebuilt as cell 0 for the default plus one cell per choice. For
				// example, raw values 2, 0, 1 sort to 0, 1, 2 and become cells 1 to 3 with those
				// lower boundaries.
				Gradient temp = new Gradient(choices.Count);

				// Get the choices sorted by their raw value
				List<SapiLayer1.Choice> sortedChoices = choices.Cast<SapiLayer1.Choice>().OrderBy(x => x.RawValue).ToList();

				// Cell 0 keeps the old default state, so a non-matching raw value keeps its
				// previous appearance.
				temp.ModifyState(0, gradient.Cells[0].State);
				for (int i = 1; i <= sortedChoices.Count; i++)
				{
					double raw = Convert.ToDouble(sortedChoices[i - 1].RawValue, System.Globalization.CultureInfo.InvariantCulture);
					ValueState state = ValueState.Default;
					string displayText = null;

					// A state and text carry over only when the old gradient has a cell whose
					// boundary equals this raw value; otherwise the cell starts at Default with no
					// text.
					int oldIndex = gradient.GetCellIndexByBoundary(raw);
					if (oldIndex != -1)
					{
						GradientCell oldCell = gradient.Cells[oldIndex];
						state = oldCell.State;
						displayText = oldCell.DisplayText;
					}
					temp.Modify(i, new GradientCell(raw, state, displayText));
				}
				gradient = temp;

				columnChoiceState.ValueType = typeof(ValueState);
				// The enum is walked in order and listing stops at NotSupported, so neither it nor
				// any value declared after it can be chosen.
				foreach (object value in Enum.GetValues(typeof(ValueState)))
				{
                    if ((ValueState)value == ValueState.NotSupported)
                    {
                        break;
                    }
					columnChoiceState.Items.Add(value);
				}
			}
			else
			{
				panelValueEdit.Visible = true;
				dataGridViewChoiceEdit.Visible = false;

				columnValueState.ValueType = typeof(ValueState);
				foreach (object value in Enum.GetValues(typeof(ValueState)))
				{
                    if ((ValueState)value == ValueState.NotSupported)
                    {
                        break;
                    }
					columnValueState.Items.Add(value);
				}
			}
		}
		/// <summary>
		/// In choice mode the add/remove buttons sit on the hidden panel, so they are left alone.
		/// </summary>
		private void UpdateUserInterface()
		{
			if (EditingChoiceGradient == false)
			{
				toolStripButtonAdd.Enabled = CanAdd;
				toolStripButtonRemove.Enabled = CanRemove;
			}
		}


		private void OnClickAdd(object sender, EventArgs e)
		{
			if (CanAdd == true)
			{
				gradient.Add();
				BuildList();
			}
		}

		private void OnClickRemove(object sender, EventArgs e)
		{
			if (CanRemove == true)
			{
				// Uses the row Tag, not the row index, because the rows are in reverse order of
				// the cells.
				gradient.Remove((int)dataGridViewValueEdit.Rows[dataGridViewValueEdit.SelectedCells[0].RowIndex].Tag);
				BuildList();
			}
		}

		delegate void BuildListDelegate();
		/// <summary>
		/// Rebuilds the visible grid from scratch, so any typed value the gradient rejected is
		/// replaced by what the gradient actually holds.
		/// </summary>
		private void BuildList()
		{
			if (EditingChoiceGradient == true)
			{
				dataGridViewChoiceEdit.Rows.Clear();
				for (int i = gradient.Cells.Count - 1; i >= 0; i--)
				{
					DataGridViewRow row = new DataGridViewRow();
					row.CreateCells(dataGridViewChoiceEdit);
					GradientCell cell = gradient.Cells[i];

					if (i == 0)
					{
						// Set a special first-row that is the default state
						// when no matching choice is found
						row.Cells[0].Value = "<default>";
					}
					else
					{
						// Attempt to find a matching choice
						SapiLayer1.Choice choice = choices.GetItemFromRawValue(cell.LowerBoundary);
						// Shows the Choice object when a choice has this exact raw value, and the
						// bare number otherwise.
						if (choice != null)
						{
							row.Cells[0].Value = choice;
						}
						else
						{
							row.Cells[0].Value = cell.LowerBoundary;
						}
					}

					row.Cells[1].Value = cell.State;
					row.Cells[2].Value = cell.DisplayText;

					row.Tag = i;

					dataGridViewChoiceEdit.Rows.Add(row);
				}
			}
			else
			{
				dataGridViewValueEdit.Rows.Clear();
				// With a single cell there is no upper bound anywhere, so the less-than column is
				// hidden.
				columnLessThan.Visible = (gradient.Cells.Count > 1);
				for (int i = gradient.Cells.Count - 1; i >= 0; i--)
				{
					DataGridViewRow row = new DataGridViewRow();
					row.CreateCells(dataGridViewValueEdit);
					// Cell 0 has no lower bound; its upper bound is cell 1's lower boundary. With
					// cells at [cell 0, 10, 20], the rows read (20, blank), (10, 20), (blank, 10).
					if (i == 0)
					{
						// Set cell[0] readonly
						row.Cells[0].ReadOnly = true;
						if (gradient.Cells.Count == 1)
						{
							columnGreaterThan.HeaderText = EvroRia.Common.Properties.Resources.Range;
							row.Cells[0].Value = EvroRia.Common.Properties.Resources.AllValues;

						}
						else
						{
							columnGreaterThan.HeaderText = EvroRia.Common.Properties.Resources.GreaterThanOrEqualTo;
							row.Cells[1].Value = gradient.Cells[1].LowerBoundary;
						}
					}
					else if (i == gradient.Cells.Count - 1)
					{
						// Set cell[1] readonly
						row.Cells[0].ValueType = typeof(double);
						// The top cell has no upper bound, so its less-than cell is read-only.
						row.Cells[0].Value = gradient.Cells[i].LowerBoundary;
						row.Cells[1].ReadOnly = true;
					}
					else
					{
						row.Cells[0].ValueType = typeof(double);
						row.Cells[0].Value = gradient.Cells[i].LowerBoundary;
						row.Cells[1].ValueType = typeof(double);
						// A range's upper bound is the lower boundary of the next cell, so the two
						// columns share values between neighbouring rows.
						row.Cells[1].Value = gradient.Cells[i + 1].LowerBoundary;
					}
					row.Cells[2].Value = gradient.Cells[i].State;
					row.Cells[3].Value = gradient.Cells[i].DisplayText;

					row.Tag = i;

					dataGridViewValueEdit.Rows.Add(row);
				}
			}
			UpdateUserInterface();
		}

		private void OnChoiceCellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			// Column 0 is read-only, so only the state or text can reach this point; both are
			// written together.
			if ((e.ColumnIndex != 1) && (e.ColumnIndex != 2))
			{
				throw new InvalidOperationException();
			}
			gradient.ModifyState(
				(int)dataGridViewChoiceEdit.Rows[e.RowIndex].Tag,
				(ValueState)dataGridViewChoiceEdit.Rows[e.RowIndex].Cells[1].Value,
				(string)dataGridViewChoiceEdit.Rows[e.RowIndex].Cells[2].Value);
		}

		private void OnValueCellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			bool rebuildList = false;

			// These two guards match the read-only cells set by BuildList: the lower bound of cell
			// 0 and the upper bound of the top cell.
			if ((e.ColumnIndex == 0) && (e.RowIndex == dataGridViewValueEdit.Rows.Count - 1))
			{
				// This cell is read-only and should never be edited
				throw new InvalidOperationException();
			}

			if ((e.ColumnIndex == 1) && (e.RowIndex == 0))
			{
				// This cell is read-only and should never be edited
				throw new InvalidOperationException();
			}

			int index = (int)dataGridViewValueEdit.Rows[e.RowIndex].Tag;
			// State and text edits change no boundaries, so they skip the rebuild.
			if ((e.ColumnIndex == 2) || (e.ColumnIndex == 3))
			{
				gradient.ModifyState(index,
					(ValueState)dataGridViewValueEdit.Rows[e.RowIndex].Cells[2].Value,
					(string)dataGridViewValueEdit.Rows[e.RowIndex].Cells[3].Value);
			}
			else
			{
				try
				{
					object temp = dataGridViewValueEdit.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
					if (temp != null && temp != DBNull.Value)
					{
						// A value that is not a double is swallowed by the catch; the rebuild in
						// finally then shows the stored boundary again.
						double val = (double)temp;
						// Infinite, NaN and double.MinValue entries are ignored and likewise
						// reverted by the rebuild.
						if (!double.IsInfinity(val) && !double.IsNaN(val) && val != double.MinValue)
						{
							if (e.ColumnIndex == 0)
							{
								gradient.Modify(index, new GradientCell(
									val,
									gradient.Cells[index].State,
									gradient.Cells[index].DisplayText));
							}
							else if (e.ColumnIndex == 1)
							{
								// Editing a row's upper bound moves the lower boundary of the next
								// cell up, which also changes that neighbour's row.
								gradient.Modify(index + 1, new GradientCell(
									val,
									gradient.Cells[index + 1].State,
									gradient.Cells[index + 1].DisplayText));
							}
						}
					}
				}
				catch (System.InvalidCastException)
				{
				}
				finally
				{
					// The rebuild happens for every boundary edit, whether it was accepted,
					// ignored or failed to cast.
					rebuildList = true;
				}
			}

			if (rebuildList == true)
			{
				// Perform these actions asynchronously so that the DataGridView.CurrentCell is set correctly before
				// the list gets rebuilt
				this.BeginInvoke(new BuildListDelegate(BuildList));
			}
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			UpdateUserInterface();
		}

		/// <summary>
		/// Attached only to the choice grid, where it cancels and silences formatting or parsing
		/// errors such as a cell value missing from the state drop-down.
		/// </summary>
		private void OnDataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			e.Cancel = true;
			e.ThrowException = false;
		}

        private void comboBoxUnits_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The default-units entry at index 0 stores an empty string; any other choice stores
            // the unit's text.
            if (comboBoxUnits.SelectedIndex > 0)
            {
                gradient.Units = comboBoxUnits.Text;
            }
            else
            {
                gradient.Units = string.Empty;
            }
        }



	}
}
