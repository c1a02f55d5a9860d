/*
 * Gives reactive models INotifyDataErrorInfo support by delegating GetErrors, HasErrors and the
 * ErrorsChanged event to an MvvmValidation adapter wrapped around one ValidationHelper. Subclasses
 * add their rules through Validator, and the adapter reports the results of those rules, so both
 * must share the helper created in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using ReactiveUI;
using SourceTree.Utils;

namespace SourceTree.Model
{
    public abstract class ValidatableReactiveBaseModel : ReactiveObject, INotifyDataErrorInfo
    {
        protected MvvmValidation.ValidationHelper Validator { get; private set; }
        private MvvmValidation.NotifyDataErrorInfoAdapter NotifyDataErrorInfoAdapter { get; set; }

        public ValidatableReactiveBaseModel()
        {
            Validator = new MvvmValidation.ValidationHelper();
            NotifyDataErrorInfoAdapter = new MvvmValidation.NotifyDataErrorInfoAdapter(Validator);
        }

        public IEnumerable GetErrors(string propertyName)
        {
            return NotifyDataErrorInfoAdapter.GetErrors(propertyName);
        }

        public bool HasErrors => NotifyDataErrorInfoAdapter.HasErrors;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add => NotifyDataErrorInfoAdapter.ErrorsChanged += value;
            remove => NotifyDataErrorInfoAdapter.ErrorsChanged -= value;
        }
    }
}
