/// <summary>
/// A single-precision number as data may carry it; the rule checks take it as a number.
/// </summary>
public struct Float
{
}
