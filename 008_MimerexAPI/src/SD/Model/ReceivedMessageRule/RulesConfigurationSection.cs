/*
 * Reads a Rules collection from a System.Configuration section into typed objects.
 * RulesConfigurationSection exposes one RulesSection, an element collection that the framework
 * fills by calling CreateNewElement for each entry and keys by the rule's Name through
 * GetElementKey. Each RuleSection holds optional subject, body, from and to fragments plus action
 * settings: a message with recipient, subject and body, closing or removing the HD ticket, and a
 * section change by full name or id. Every property reads and writes through the base indexer
 * under a string that must equal its ConfigurationProperty name.
 */
using System.Configuration;

namespace Mimerex.API.SD.Model.ReceivedMessageRule
{
    internal class RulesConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("Rules")]
        public RulesSection Rules
        {
            // The cast holds because the framework builds the value for this name from the
            // property's declared type, RulesSection.
            get { return (RulesSection)this["Rules"]; }
            set { this["Rules"] = value; }
        }
    }

    internal class RuleSection : ConfigurationSection
    {
        /// <summary>
        /// Name is required and is the collection key, so every rule must have one, and two rules
        /// with the same Name address the same entry.
        /// </summary>
        [ConfigurationProperty("Name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["Name"]; }
            set { this["Name"] = value; }
        }
        [ConfigurationProperty("SubjectFragment")]
        public string SubjectFragment
        {
            get { return (string)this["SubjectFragment"]; }
            set { this["SubjectFragment"] = value; }
        }

        [ConfigurationProperty("BodyFragment")]
        public string BodyFragment
        {
            get { return (string)this["BodyFragment"]; }
            set { this["BodyFragment"] = value; }
        }


        [ConfigurationProperty("FromFragment")]
        public string FromFragment
        {
            get { return (string)this["FromFragment"]; }
            set { this["FromFragment"] = value; }
        }

        [ConfigurationProperty("ToFragment")]
        public string ToFragment
        {
            get { return (string)this["ToFragment"]; }
            set { this["ToFragment"] = value; }
        }

        /// <summary>
        /// Flags declared with DefaultValue false read as false when the attribute is absent, so
        /// the cast to bool always has a value to unbox.
        /// </summary>
        [ConfigurationProperty("SendMessage", DefaultValue = false)]
        public bool SendMessage
        {
            get { return (bool)this["SendMessage"]; }
            set { this["SendMessage"] = value; }
        }

        [ConfigurationProperty("SendMessageTo")]
        public string SendMessageTo
        {
            get { return (string)this["SendMessageTo"]; }
            set { this["SendMessageTo"] = value; }
        }

        [ConfigurationProperty("SendMessageSubject")]
        public string SendMessageSubject
        {
            get { return (string)this["SendMessageSubject"]; }
            set { this["SendMessageSubject"] = value; }
        }

        [ConfigurationProperty("SendMessageBody")]
        public string SendMessageBody
        {
            get { return (string)this["SendMessageBody"]; }
            set { this["SendMessageBody"] = value; }
        }

        [ConfigurationProperty("CloseHdTicket", DefaultValue = false)]
        public bool CloseHdTicket
        {
            get { return (bool)this["CloseHdTicket"]; }
            set { this["CloseHdTicket"] = value; }
        }

        [ConfigurationProperty("ChangeSection", DefaultValue = false)]
        public bool ChangeSection
        {
            get { return (bool)this["ChangeSection"]; }
            set { this["ChangeSection"] = value; }
        }

        [ConfigurationProperty("ChangeSectionFullName")]
        public string ChangeSectionFullName
        {
            get { return (string)this["ChangeSectionFullName"]; }
            set { this["ChangeSectionFullName"] = value; }
        }
        [ConfigurationProperty("ChangeSectionId")]
        public int? ChangeSectionId
        {
            get { return (int?)this["ChangeSectionId"]; }
            set { this["ChangeSectionId"] = value; }
        }
        [ConfigurationProperty("RemoveHdTicket", DefaultValue = false)]
        public bool RemoveHdTicket
        {
            get { return (bool)this["RemoveHdTicket"]; }
            set { this["RemoveHdTicket"] = value; }
        }
    }

    /// <summary>
    /// AddRemoveClearMap lets the configuration build the list with add, remove and clear elements,
    /// each matched by key.
    /// </summary>
    [ConfigurationCollection(typeof(RuleSection), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
    internal class RulesSection : ConfigurationElementCollection
    {
        public RulesSection()
        {

        }

        public RuleSection this[int index]
        {
            get
            {
                return (RuleSection)BaseGet(index);
            }
        }

        /// <summary>
        /// The new modifier hides ConfigurationElement's own string indexer, which reads a property
        /// by name; this one looks up a rule by its Name key instead.
        /// </summary>
        public new RuleSection this[string name]
        {
            get
            {
                return (RuleSection)BaseGet(name);
            }
        }

        /// <summary>
        /// Inserts at the given position rather than appending.
        /// </summary>
        public void Add(int index, RuleSection element)
        {
            this.BaseAdd(index, element);
        }

        public void Remove(string name)
        {
            this.BaseRemove(name);
        }

        /// <summary>
        /// Removes by the key GetElementKey derives, so the element's Name, not the instance,
        /// decides which entry goes.
        /// </summary>
        public void Remove(RuleSection element)
        {
            this.BaseRemove(this.GetElementKey(element));
        }

        public void Clear()
        {
            this.BaseClear();
        }

        public void RemoveAt(int index)
        {
            this.BaseRemoveAt(index);
        }

        public string GetKey(int index)
        {
            return (string)this.BaseGetKey(index);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new RuleSection();
        }

        /// <summary>
        /// This Name is the key used by the string indexer, Remove(string) and GetKey.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((RuleSection)element).Name;
        }
    }
}
