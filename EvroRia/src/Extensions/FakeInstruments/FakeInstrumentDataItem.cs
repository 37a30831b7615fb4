/*
 * Presents a FakeInstrument as a read-only DataItem: most properties forward to the instrument,
 * writing RawValue throws, and the instrument's Update events are passed on through OnUpdateEvent.
 * The constructor subscribes before calling Init, and Dispose(true) removes the same handler, so a
 * disposed item no longer relays updates.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using EvroRia.Common;
using EvroRia.UnitConversion;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using SapiLayer1;

namespace EvroRia.Extensions.FakeInstruments {
   public sealed class FakeInstrumentDataItem : DataItem {
      private FakeInstrument instrument;

      internal FakeInstrumentDataItem(FakeInstrument instrument, Qualifier qualifier)
         : base(qualifier) {
         this.instrument = instrument;
         // Until Dispose removes this handler, the instrument's event holds a reference to this
         // item.
         this.instrument.Update += new EventHandler<ResultEventArgs>(OnInstrumentUpdate);

         // ask the data item to initialize itself:
         Init();
      }

      protected override void Dispose(bool disposing) {
         if (disposing) {
            instrument.Update -= new EventHandler<ResultEventArgs>(OnInstrumentUpdate);
         }
         base.Dispose(disposing);
      }

      void OnInstrumentUpdate(object sender, ResultEventArgs e) {
         OnUpdateEvent(e);
      }

      public override Type DataType {
         get { return instrument.DataType; }
      }

      public override string RawUnits {
         get { return instrument.Units; }
      }

      public override object RawValue {
         get { return instrument.Value; }
         set { throw new InvalidOperationException("Fake instruments are read-only"); }
      }

      public override Channel Channel {
         get { return instrument.Channel; }
      }

      public override string Description {
         get { return instrument.Description; }
      }

      public override bool IsReadOnly {
         get { return true; }
      }

      public override ChoiceCollection Choices {
         get { return null; }
      }

      public override object Min {
         get {
            AxisRange axisRange = AxisRange;
            // An axis range that has a value takes precedence over the instrument's own limit; for
            // example, a range of 0 to 100 gives Min 0 whatever instrument.Minimum says.
            return axisRange.HasValue ? AxisRange.Minimum : instrument.Minimum;
         }
      }

      public override object Max {
         get {
            AxisRange axisRange = AxisRange;
            // Same precedence as Min, using the range's Maximum.
            return axisRange.HasValue ? AxisRange.Maximum : instrument.Maximum;
         }
      }

      protected override object RawPrecision {
         get { return instrument.Precision; }
      }

      public override string Name {
         get {
            // The instrument name is placed into a resource format string using invariant culture;
            // ShortName returns the same text.
            return string.Format(
               CultureInfo.InvariantCulture,
               EvroRia.Common.Properties.Resources.FakeInstumentTitleDisplayName,
               instrument.Name);
         }
      }

      public override string ShortName {
         get {
         return this.Name;
         }
      }

      public override ValueState ValueState {
         get {
            ValueState instrumentState = instrument.ValueState;
            // The instrument's state wins unless it reports Default, in which case the base class
            // state is used.
            return instrumentState != ValueState.Default ? instrumentState : base.ValueState;
         }
      }

   }
}
