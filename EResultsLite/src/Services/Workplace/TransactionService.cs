/*
 * Tracks one open transaction through a flag and a snapshot field, and BeginTransaction returns
 * this same object, so a using block around it ends the transaction in Dispose unless Commit or
 * Rollback already cleared the flag.
 */
using EResultsLite.Common.Model;
using EResultsLite.Services.Interfaces;
using System;
using System.Collections.Immutable;

namespace EResultsLite.Services.Workplace
{
    public class TransactionService : ITransactionService, IDisposable
    {
        private readonly IWorkplaceService _workplaceService;
        /// <summary>
        /// Held as an immutable list, so later edits to the workplace data leave this snapshot
        /// unchanged for Rollback.
        /// </summary>
        private ImmutableList<Course> _originalData;

        private bool _transactionActive = false;

        public TransactionService(IWorkplaceService workplaceService)
        {
            _workplaceService = workplaceService;
        }

        public IDisposable BeginTransaction()
        {
            if (_transactionActive)
                throw new InvalidOperationException("Transaction service is not thread safe. Only one transaction can be active at the same time.");

            _transactionActive = true;

            _workplaceService.EnableAutoSave(false, false);

            _originalData = _workplaceService.GetData();

            return this;
        }

        public void Commit()
        {
            _workplaceService.EnableAutoSave(true, true);
            _transactionActive = false;
        }

        public void Rollback()
        {
            _workplaceService.RestoreData(_originalData);

            _workplaceService.EnableAutoSave(true, false);

            _transactionActive = false;
        }

        public void Dispose()
        {
            // After Commit or Rollback the flag is false, so disposing the handle at the end of a
            // using block leaves auto-save untouched.
            if (!_transactionActive)
                return;

            _workplaceService.EnableAutoSave(true, false);

            _transactionActive = false;
        }
    }
}
