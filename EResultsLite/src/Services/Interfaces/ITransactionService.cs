/*
 * BeginTransaction returns an IDisposable; Commit and Rollback are the two outcome calls.
 */
using System;
namespace EResultsLite.Services.Interfaces;
public interface ITransactionService
{
    IDisposable BeginTransaction();
    void Commit();
    void Rollback();
}
