/*
 * Holds one property value as a string, bool, int and DateTime, plus a text Value and an Exists
 * flag.
 */
using System;

namespace Mimerex.API.Common.Model;

public class CustomPropertyResult
{
  public string sPropertyValue { get; set; }
  public bool bPropertyValue { get; set; }
  public int iPropertyValue { get; set; }
  public DateTime dPropertyValue { get; set; }
  public string Value { get; set; }
  public bool Exists { get; set; }
}
