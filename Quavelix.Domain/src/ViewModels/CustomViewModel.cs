/*
 * Common base for the view models: it derives from MVVM Light's ViewModelBase and overrides
 * RaisePropertyChanged(string) by passing the name straight to the base implementation.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

using Quavelix.Data;
using Quavelix.Domain.Configuration;
using static Quavelix.Domain.Tools.Messages.MessageManager;

namespace Quavelix.Domain.ViewModels
{
    public abstract class CustomViewModel : ViewModelBase
    {
        public override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }
    }
}
