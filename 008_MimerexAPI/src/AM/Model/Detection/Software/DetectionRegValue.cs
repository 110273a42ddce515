/*
 * Builds one registry-value detection record, holding a key type, path, name and value, either
 * from a binary archive or from a dictionary of JSON fields. Both constructors turn an
 * unrecognised type number into Uninstall, so Type always holds a defined KeyType.
 */
using System;
using System.Collections.Generic;

namespace Mimerex.API.AM.Model.Detection.Software
{
    public class DetectionRegValue
    {
        /// <summary>
        /// Hodnota udaje
        /// </summary>
        public KeyType Type { get; }
        
        /// <summary>
        /// Hodnota udaje
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Hodnota udaje
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Hodnota udaje
        /// </summary>
        public string Value { get; }

        public DetectionRegValue(DetectionArchive ar)
        {
            // The type is read as a short, then path, name and value follow in that order, so the
            // archive must be read in exactly this sequence.
            short tmp = ar.ReadShort();

            // For example, a stored 3 is not a defined KeyType, so Type becomes Uninstall.
            if (!Enum.IsDefined(typeof(KeyType), (int)tmp)) {
                Type = KeyType.Uninstall;
            } else {
                Type = (KeyType)tmp;
            }

            Path = ar.ReadString();
            Name = ar.ReadString();
            Value = ar.ReadString();
        }
        
        public DetectionRegValue(Dictionary<string, object> dict)
        {
            // The fallback of 0 is not a defined KeyType, so it also ends up as Uninstall.
            int tmp = ScanJsonHelper.GetValue<int>(dict, "Type", 0);

            if (!Enum.IsDefined(typeof(KeyType), tmp))
            {
                Type = KeyType.Uninstall;
            }
            else
            {
                Type = (KeyType)tmp;
            }

            Path = ScanJsonHelper.GetValue<string>(dict, "Path", null);
            Name = ScanJsonHelper.GetValue<string>(dict, "Name", null);
            Value = ScanJsonHelper.GetValue<string>(dict, "Value", null);
        }


        /// <summary>
        /// Uninstall (256) stands apart from the hive values 1 and 2 and is the fallback for
        /// unknown type numbers.
        /// </summary>
        public enum KeyType
        {
            CurrentUser = 1,
            LocalMachine = 2,
            Uninstall = 256
        }
    }
}
