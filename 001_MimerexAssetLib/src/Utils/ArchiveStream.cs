/*
 * Adds typed read and write helpers to an in-memory stream for a binary software library format:
 * fixed-size numbers in BitConverter byte order, 12-byte dates holding an OLE automation double,
 * and strings prefixed by a 16-bit byte count. On top of these, ReadClassObject and
 * WriteClassObject serialize objects by reflection, taking SwLibBase properties first and then the
 * object's own, with each property type mapped to one primitive. WriteClassObject also writes a
 * one-byte type tag that ReadClassObject does not read, so a reader must consume that tag before
 * calling it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Mimerex.API.AM.Model.SwLibrary;

namespace Mimerex.API.Utils
{
  public class ArchiveStream : MemoryStream
  {
    public virtual bool IsUnicode { get; set; }

    /// <summary>
    /// When set, ReadString decodes UTF-16, otherwise ASCII; Write(string) always writes UTF-16
    /// whatever this flag holds.
    /// </summary>
    public ArchiveStream() => IsUnicode = true; // only new version now

    #region Stream
    public DateTime ReadDate()
    {
      // A date takes 12 bytes: the first 4 are skipped and bytes 4 to 11 hold the double passed to
      // FromOADate, matching Write(DateTime), which emits 4 zero bytes and then the 8-byte double.
      byte[] buf = new byte[12];
      if (Read(buf, 0, buf.Length) != buf.Length)
        throw new EndOfStreamException();
      return DateTime.FromOADate(BitConverter.ToDouble(buf, 4));
    }

    public DateTime? ReadCOleDateTime()
    {
      byte[] buf = new byte[12];
      if (Read(buf, 0, buf.Length) != buf.Length)
        throw new EndOfStreamException();
      // Here the double sits in the first 8 bytes: eight zero bytes followed by 1 return null,
      // while eight zeros followed by 0 give FromOADate(0.0).
      var emptyCheckedBytes = buf.Take(8);

      // COleDateTime::GetStatus -> COleDateTime::null
      const byte leadingZeros = 8;
      if (emptyCheckedBytes.All(b => b == 0) && buf[leadingZeros] == 1)
      {
        return null;
      }
      return DateTime.FromOADate(BitConverter.ToDouble(emptyCheckedBytes.ToArray()));
    }

    public void Write(DateTime input)
    {
      byte[] dt = BitConverter.GetBytes(input.ToOADate());
      var buffer = new byte[4];
      Write(buffer, 0, buffer.Length);
      Write(dt, 0, dt.Length);
    }

    public string ReadString()
    {
      byte[] buf = new byte[2];
      if (Read(buf, 0, buf.Length) != buf.Length)
        throw new EndOfStreamException();
      // The prefix counts bytes, not characters, so with IsUnicode a count of 6 decodes to 3
      // characters; a count of 0 returns an empty string without reading further.
      ushort cnt = BitConverter.ToUInt16(buf);
      if (cnt == 0)
        return "";
      buf = new byte[cnt];
      if (Read(buf, 0, buf.Length) != buf.Length)
        throw new EndOfStreamException();
      return IsUnicode ? Encoding.Unicode.GetString(buf) : Encoding.ASCII.GetString(buf);
    }

    public void Write(string input)
    {
      // Null is written the same as empty, with a zero length prefix, so it reads back as an empty
      // string.
      input ??= string.Empty;

      // is expected 'ushort' lenght
      int byteCount = Encoding.Unicode.GetByteCount(input);

      if (byteCount > ushort.MaxValue)
      {
        // 65kB will be used as space for string size
        var truncateHint = $"...(truncated to fit 65kB,original len={byteCount} bytes)";

        // Keeps 32767 characters in total, e.g. a 40000-character string (80000 bytes) keeps its
        // first 32767 minus hint-length characters and then the hint, 65534 bytes that fit the
        // ushort prefix.
        input = string.Concat(input.AsSpan(0, ushort.MaxValue / 2 - truncateHint.Length), truncateHint.AsSpan());
      }

      byte[] s = Encoding.Unicode.GetBytes(input);
      byte[] c = BitConverter.GetBytes((ushort)s.Length);
      Write(c, 0, c.Length);
      Write(s, 0, s.Length);
    }

    public bool ReadBool()
    {
      // Booleans take 4 bytes as an int; any nonzero value reads as true, and Write(bool) writes 1
      // or 0.
      return ReadInt() != 0;
    }

    internal void Write(bool input)
    {
      Write(input ? 1 : 0);
    }

    public int ReadInt()
    {
      byte[] buf = new byte[4];
      if (Read(buf, 0, buf.Length) != buf.Length)
        throw new EndOfStreamException();
      return BitConverter.ToInt32(buf, 0);
    } // utility method to read 1 int from stream

    public uint ReadUint()
    {
      byte[] buf = new byte[4];
      if (Read(buf, 0, buf.Length) != buf.Length)
        throw new EndOfStreamException();
      return BitConverter.ToUInt32(buf, 0);
    }

    public short ReadShort()
    {
      byte[] buf = new byte[2];
      if (Read(buf, 0, buf.Length) != buf.Length)
        throw new EndOfStreamException();
      return BitConverter.ToInt16(buf, 0);
    }

    internal long ReadLong()
    {
      byte[] buf = new byte[8];
      if (Read(buf, 0, buf.Length) != buf.Length)
        throw new EndOfStreamException();
      return BitConverter.ToInt64(buf, 0);
    }

    internal float ReadFloat()
    {
      byte[] buf = new byte[4];
      if (Read(buf, 0, buf.Length) != buf.Length)
        throw new EndOfStreamException();
      return BitConverter.ToSingle(buf, 0);
    }

    public void Write(int? input)
    {
      // A null value is written as 0, so it reads back as 0 and cannot be told apart from a real
      // zero.
      byte[] n = BitConverter.GetBytes(input.GetValueOrDefault());
      Write(n, 0, n.Length);
    }

    public short ReadWord()
    {
      byte[] buf = new byte[2];
      this.Read(buf, 0, buf.Length);
      return BitConverter.ToInt16(buf, 0);
    }

    public void Write(short input)
    {
      byte[] b = BitConverter.GetBytes(input);
      Write(b, 0, b.Length);
    }
    #endregion

    #region Sw/HwLibrary
    /// <summary>
    /// The header holds the 10-byte ASCII version tag, the current local time in the 12-byte date
    /// layout and the length-prefixed "__ALC__" string, in that order.
    /// </summary>
    public void WriteSwLibHeader()
    {
      // EP_INI_FILE_FORMAT_VERSION
      byte[] version = Encoding.ASCII.GetBytes("EPSWLIB002");
      Write(version, 0, version.Length);
      // CTime::GetCurrentTime()
      Write(DateTime.Now);

      Write("__ALC__");
    }

    /// <summary>
    /// Return union of SwLibBase and parametr o (1st base properties)
    /// </summary>
    /// <param name="o"></param>
    private IEnumerable<PropertyInfo> GetBasePropsFirst(object o)
    {
      var unknown = o.GetType().GetProperties();
      // Properties are matched by name, so a base property seen again on the derived type is not
      // serialized twice.
      return _baseProps.Concat(unknown.Where(prop => !_baseProps.Select(b => b.Name).Contains(prop.Name)));
    }

    /// <summary>
    /// Read/Write object properties in order
    /// </summary>
    public void ReadClassObject(object o)
    {
      var props = GetBasePropsFirst(o);
      foreach (var prop in props)
      {
        var val = prop.GetValue(o);
        // Each property is overwritten from the stream in order. Enum properties are skipped
        // without consuming bytes, and nullable bool or DateTime properties match no branch and
        // throw.
        if (prop.PropertyType == typeof(string))
          prop.SetValue(o, ReadString());
        else if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(int?))
          prop.SetValue(o, ReadInt());
        else if (prop.PropertyType == typeof(uint) || prop.PropertyType == typeof(uint?))
          prop.SetValue(o, ReadUint());
        else if (prop.PropertyType == typeof(short) || prop.PropertyType == typeof(short?))
          prop.SetValue(o, ReadShort());
        else if (prop.PropertyType == typeof(bool))
          prop.SetValue(o, ReadBool());
        else if (prop.PropertyType == typeof(DateTime))
          prop.SetValue(o, ReadDate());
        else if (!prop.PropertyType.IsEnum)
          throw new ArgumentOutOfRangeException($"Failed to read {o.GetType()}.{prop.Name} with type {prop.PropertyType}.");
      }
    }

    private void WriteObjectType(object o)
    {
      var tp = o.GetType();
      // Tags 1 to 5 identify the five supported library types; any other type throws before
      // anything is written.
      if (tp == typeof(SwLibCompany))
        WriteByte(1); // COMP_TEXT
      else if (tp == typeof(SwLibProduct))
        WriteByte(2); // PROD_TEXT
      else if (tp == typeof(SwLibProductPack))
        WriteByte(3); // PACK_TEXT
      else if (tp == typeof(SwLibRegImage))
        WriteByte(4); // REGI_TEXT
      else if (tp == typeof(SwLibFileImage))
        WriteByte(5); // FILE_TEXT
      else
        throw new ArgumentOutOfRangeException($"Invalid object type {o.GetType()}.");
    }

    /// <summary>
    /// Read/Write object properties in order
    /// </summary>
    public void WriteClassObject(object o)
    {
      WriteObjectType(o);
      var props = GetBasePropsFirst(o);
      foreach (var prop in props)
      {
        var val = prop.GetValue(o);
        // These branches mirror ReadClassObject so widths and order round-trip, with null written
        // as zero, empty, false or the default date.
        if (prop.PropertyType == typeof(string))
          Write((string)val);
        else if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(int?))
          Write((int?)val);
        else if (prop.PropertyType == typeof(uint) || prop.PropertyType == typeof(uint?))
          Write(unchecked((int?)(uint?)val));
        else if (prop.PropertyType == typeof(short) || prop.PropertyType == typeof(short?))
          Write(((short?)val).GetValueOrDefault());
        else if (prop.PropertyType == typeof(bool))
          Write((bool?)val ?? false);
        else if (prop.PropertyType == typeof(DateTime))
          Write((DateTime?)val ?? default);
        else if (!prop.PropertyType.IsEnum)
          throw new ArgumentOutOfRangeException($"Failed to write {o.GetType()}\r\n                        .{prop.Name} with type {prop.PropertyType}.");
      }
    }

    public void WriteClassObjects(IEnumerable<object> objects)
    {
      foreach (var o in objects)
        WriteClassObject(o);
    }

    /// <summary>
    /// Read once for the type and shared by the object reader and writer to put base properties
    /// first.
    /// </summary>
    static readonly PropertyInfo[] _baseProps = typeof(SwLibBase).GetProperties();
    #endregion
  }
}
