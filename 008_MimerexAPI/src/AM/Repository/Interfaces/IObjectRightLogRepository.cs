/*
 * Declares one write operation that records a NodeRightLog entry and returns nothing.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IObjectRightLogRepository
{
    void Write(NodeRightLog model);
}
