/*
 * Repository contract for subject view models. GetAll hands the collection to a callback instead
 * of returning it; Save, Revert and Delete each take one model.
 */
using System;
using System.Collections.Generic;
using Quavelix.Domain.ViewModels;

namespace Quavelix.Domain.Repositories
{
    public interface ISubjectViewModelRepository
    {
        void GetAll(Action<IEnumerable<SubjectViewModel>> action);
        void Save(SubjectViewModel subjectViewModel);
        void Revert(SubjectViewModel subjectViewModel);
        void Delete(SubjectViewModel subjectViewModel);
    }
}
