/*
 * A named string setting whose GetValue shows "-" when Value is null or empty.
 */
namespace Mimerex.API.Common.Model;

public class AdvancedSetting
{
  public string Value { get; set; }
  public string Name { get; set; }
  public string GetValue() => string.IsNullOrEmpty(Value) ? "-" : Value;
}
