/*
 * Declares four arithmetic operations as choices, valued zero to three in the order written.
 */
namespace EvroRia.Extensions.FakeInstruments {
	public enum OffsetMethod {
		Addition, Subtraction, Multiplication, Division
	}
}
