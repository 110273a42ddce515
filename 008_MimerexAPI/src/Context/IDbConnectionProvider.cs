/*
 * Provides database connections that are released after use and exposes the current transaction.
 * It also receives notices when a transaction starts and ends, and accepts actions to run after
 * commit.
 */
using System.Data;

namespace Mimerex.API.Context;

public interface IDbConnectionProvider
{
    IDbConnection GetDbConnection();

    void ReleaseConnection(IDbConnection connection);

    IDbTransaction GetDbTransaction();

    void RegisterAfterCommitAction(Action commitAction);

    void TransactionCreated(IDbTransaction transaction);

    void TransactionEnded();
}
