using System;
using System.Collections.Generic;
using System.Linq;
using Quavelix.Data;
using Quavelix.Domain.ViewModels;

namespace Quavelix.Domain.Repositories
{
    /// <summary>
    /// The NDB store: subjects kept one by one in the embedded database (DatabaseInstance).
    /// GetAll calls back before it returns.
    /// </summary>
    public class SubjectViewModelRepository : ISubjectViewModelRepository
    {
        private readonly DatabaseInstance _database = new DatabaseInstance();

        public void GetAll(Action<IEnumerable<SubjectViewModel>> action)
        {
            action(_database.GetAll().Select(s => new SubjectViewModel(SubjectModelMapper.ToSubjectModel(s))).ToList());
        }

        public void Save(SubjectViewModel subjectViewModel)
        {
            _database.Save(SubjectModelMapper.ToExchangeSubject(subjectViewModel.Model));
        }

        /// <summary>
        /// Puts the stored values back into the subject; a subject never saved keeps its values.
        /// </summary>
        public void Revert(SubjectViewModel subjectViewModel)
        {
            var stored = _database.Get(subjectViewModel.Model.Id);
            if (stored != null)
            {
                SubjectModelMapper.CopyInto(stored, subjectViewModel.Model);
                subjectViewModel.IsDirty = false;
            }
        }

        public void Delete(SubjectViewModel subjectViewModel)
        {
            _database.Delete(subjectViewModel.Model.Id);
        }
    }
}
