/*
 * Implements ISubjectViewModelRepository with generated demo data so that screens have content at
 * design time.
 */
using System;
using System.Collections.Generic;
using Quavelix.Domain.Models;
using Quavelix.Domain.Tools;
using Quavelix.Domain.ViewModels;

namespace Quavelix.Domain.Repositories
{
    /// <summary>
    /// Design-time store: three demo subjects, nothing saved.
    /// </summary>
    public class DesignSubjectViewModelRepository : ISubjectViewModelRepository
    {
        /// <summary>
        /// Calls the action at once, before returning, with three fresh subjects whose new Guids
        /// differ on every call.
        /// </summary>
        public void GetAll(Action<IEnumerable<SubjectViewModel>> action)
        {
            var subjects = new List<SubjectViewModel>();
            for (int i = 0; i < 3; i++)
            {
                var model = new SubjectModel { Id = Guid.NewGuid() };
                DesignHelper.FillWithDemoData(model);
                subjects.Add(new SubjectViewModel(model));
            }
            action(subjects);
        }

        /// <summary>
        /// Save, Revert and Delete do nothing, so edits made at design time are never kept.
        /// </summary>
        public void Save(SubjectViewModel subjectViewModel)
        {
        }

        public void Revert(SubjectViewModel subjectViewModel)
        {
        }

        public void Delete(SubjectViewModel subjectViewModel)
        {
        }
    }
}
