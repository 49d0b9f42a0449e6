using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quavelix.Data;
using Quavelix.Domain.Exchange;
using Quavelix.Domain.ViewModels;

namespace Quavelix.Domain.Repositories
{
    /// <summary>
    /// The XML store: all subjects in one file of the exchange format (DataFileManager's database
    /// file), rewritten on every save or delete. GetAll calls back before it returns.
    /// </summary>
    public class XmlSubjectViewModelRepository : ISubjectViewModelRepository
    {
        private readonly ExchangeManager _exchangeManager = new ExchangeManager();
        private readonly List<SubjectViewModel> _subjects = new List<SubjectViewModel>();

        private string DatabaseFile
        {
            get { return DataFileManager.Instance.DatabaseFileFullName; }
        }

        public void GetAll(Action<IEnumerable<SubjectViewModel>> action)
        {
            _subjects.Clear();
            if (File.Exists(DatabaseFile))
            {
                _subjects.AddRange(_exchangeManager.ImportDatabase(DatabaseFile).Select(m => new SubjectViewModel(m)));
            }
            action(_subjects.ToList());
        }

        public void Save(SubjectViewModel subjectViewModel)
        {
            if (!_subjects.Contains(subjectViewModel))
            {
                _subjects.Add(subjectViewModel);
            }
            _exchangeManager.ExportDatabase(DatabaseFile, _subjects);
        }

        /// <summary>
        /// Puts the stored values back into the subject; a subject never saved keeps its values.
        /// </summary>
        public void Revert(SubjectViewModel subjectViewModel)
        {
            if (!File.Exists(DatabaseFile))
            {
                return;
            }
            var stored = _exchangeManager.ImportDatabase(DatabaseFile).FirstOrDefault(m => m.Id == subjectViewModel.Model.Id);
            if (stored != null)
            {
                SubjectModelMapper.CopyInto(SubjectModelMapper.ToExchangeSubject(stored), subjectViewModel.Model);
                subjectViewModel.IsDirty = false;
            }
        }

        public void Delete(SubjectViewModel subjectViewModel)
        {
            _subjects.Remove(subjectViewModel);
            _exchangeManager.ExportDatabase(DatabaseFile, _subjects);
        }
    }
}
