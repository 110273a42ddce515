using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Mimerex.ActivationKey.Modules;

namespace Mimerex.ActivationKey
{
    /// <summary>
    /// The activation key of the installation. The key's format is not part of this code, so no
    /// key can be checked here: the stored key is read, but never accepted. isKeyLoaded() stays
    /// false, every module check refuses, and the key holds no module.
    /// </summary>
    public class ActivationKey
    {
        /// <summary>
        /// The key text as it was read or given; null when none was read.
        /// </summary>
        public string Content { get; private set; }

        /// <summary>
        /// When the key was made; null while no key is loaded.
        /// </summary>
        public DateTime? KeyCreated { get; private set; }

        /// <summary>
        /// The organization the key was issued to; null while no key is loaded.
        /// </summary>
        public string Organization { get; private set; }

        /// <summary>
        /// Reads the stored key (tDb.sDbActivation) on the given connection and transaction.
        /// </summary>
        public void LoadKey(SqlConnection connection, SqlTransaction transaction = null)
        {
            using (var command = new SqlCommand("select top 1 sDbActivation from tDb", connection, transaction))
            {
                Content = command.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// Takes a key as text. It cannot be checked here, so it is refused with an
        /// ActivationKeyException and the key stays not loaded.
        /// </summary>
        public void LoadKey(string key)
        {
            Content = key;
            throw new ActivationKeyException("The activation key cannot be checked.");
        }

        public bool isKeyLoaded()
        {
            return false;
        }

        public bool isSaasKey()
        {
            return false;
        }

        /// <summary>
        /// True when the key holds the module and it has not expired; no key is loaded, so never.
        /// </summary>
        public bool CheckModuleValidity(int moduleNumber)
        {
            return false;
        }

        /// <summary>
        /// The module of that number held by the key, or null when the key holds none.
        /// </summary>
        public LicenseModule GetModule(int moduleNumber)
        {
            return null;
        }

        public LicenseModule GetModule(ModuleKey moduleKey)
        {
            return GetModule((int)moduleKey);
        }

        public List<LicenseModule> GetAllActivatedModules()
        {
            return new List<LicenseModule>();
        }
    }
}
