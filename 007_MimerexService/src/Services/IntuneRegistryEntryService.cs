/*
 * Turns an Intune registry entry into an uninstall table row. The row carries a SHA-1 hash of a
 * semicolon-delimited signature built from path, name, version and publisher, in that order.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.AM.Intune;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;

using System.Security.Cryptography;
using System.Text;

namespace Mimerex.Service.Services
{
    internal class IntuneRegistryEntryService : ServiceBase, IIntuneRegistryEntryService
    {
        public IntuneRegistryEntryService(ILogger<IntuneRegistryEntryService> logger) : base(logger)
        {

        }

        public byte[] CalculateHash(IntuneRegistryEntryModel intuneRegistryEntry)
        {
            logger.LogTrace("");
            // The signature is encoded as UTF-16 little-endian before hashing, so equal field
            // values always give the same 20-byte hash.
            return SHA1.HashData(Encoding.Unicode.GetBytes(CreateCsvSignature(intuneRegistryEntry)));
        }

        public tblRegUninstall ToTableModel(IntuneRegistryEntryModel intuneRegistryEntry)
        {
            logger.LogTrace("");
            return new tblRegUninstall
            {
                txtDisplayName = intuneRegistryEntry.Name,
                txtDisplayVersion = intuneRegistryEntry.Version,
                txtPublisher = intuneRegistryEntry.Publisher,
                txtPath = intuneRegistryEntry.Path,
                Hash = CalculateHash(intuneRegistryEntry),
                lintRootRegKeyId = 256,
            };
        }

        private string CreateCsvSignature(IntuneRegistryEntryModel intuneRegistryEntry)
        {
            var builder = new StringBuilder();
            // The field order is part of the hash, so swapping two fields changes every stored
            // hash.
            builder.Append(CsvFormat(intuneRegistryEntry.Path)).Append(CsvFormat(intuneRegistryEntry.Name)).Append(CsvFormat(intuneRegistryEntry.Version))
               .Append(CsvFormat(intuneRegistryEntry.Publisher));
            return builder.ToString();
        }

        /// <summary>
        /// Null and empty both become ";", so they hash the same. Other values are quoted with
        /// inner quotes doubled, so a"b becomes "a""b";.
        /// </summary>
        private static string CsvFormat(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return ";";
            }

            return "\"" + value.Replace("\"", "\"\"") + "\";";
        }
    }
}
