/*
 * Holds a node's section and SLA state in public fields; as a struct it is copied on every
 * assignment.
 */
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.Nodes;

public struct NodeSectionSlaStruct
{
    public bool hasSection;
    public bool hasSla;
    public int sectionFromDevice;
    public int slaFromDevice;

    public bool canChangeSla;
    public tHdSection section;
    public tSla sla;
    public string originalSectionValue;
    public string originalSlaValue;
}
