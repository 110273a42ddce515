// DataContract and DataMember, which the models use without importing their namespace.
global using System.Runtime.Serialization;
