// Stand-in for the MvvmValidation library, which is not served: rules registered per target,
// validated on demand, errors reported through INotifyDataErrorInfo. Only the members the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MvvmValidation
{
    public sealed class RuleResult
    {
        private RuleResult(bool isValid, string error) { IsValid = isValid; Error = error; }

        public bool IsValid { get; }
        public string Error { get; }

        public static RuleResult Valid() => new RuleResult(true, null);
        public static RuleResult Invalid(string error) => new RuleResult(false, error);
    }

    public sealed class ValidationResult
    {
        internal ValidationResult(IReadOnlyList<string> errors) { ErrorList = errors; }

        public IReadOnlyList<string> ErrorList { get; }
        public bool IsValid => ErrorList.Count == 0;
    }

    public class ValidationHelper
    {
        private readonly List<(object[] Targets, Func<RuleResult> Rule)> _rules = new List<(object[], Func<RuleResult>)>();
        private readonly Dictionary<object, List<string>> _errors = new Dictionary<object, List<string>>();

        public event EventHandler<ValidationResultChangedEventArgs> ResultChanged;

        public void AddRule(object target, Func<RuleResult> rule) => _rules.Add((new[] { target }, rule));

        public void AddRule(object target1, object target2, Func<RuleResult> rule) => _rules.Add((new[] { target1, target2 }, rule));

        public ValidationResult Validate(object target)
        {
            var errors = _rules.Where(r => r.Targets.Contains(target)).Select(r => r.Rule()).Where(r => !r.IsValid)
                .Select(r => r.Error).Distinct().ToList();
            _errors[target] = errors;
            ResultChanged?.Invoke(this, new ValidationResultChangedEventArgs(target));
            return new ValidationResult(errors);
        }

        public ValidationResult ValidateAll()
        {
            foreach (var target in _rules.SelectMany(r => r.Targets).Distinct().ToList())
                Validate(target);
            return GetResult();
        }

        public ValidationResult GetResult() => new ValidationResult(_errors.Values.SelectMany(e => e).ToList());

        public ValidationResult GetResult(object target) =>
            new ValidationResult(_errors.TryGetValue(target, out var errors) ? errors : new List<string>());
    }

    public class ValidationResultChangedEventArgs : EventArgs
    {
        public ValidationResultChangedEventArgs(object target) { Target = target; }

        public object Target { get; }
    }

    public class NotifyDataErrorInfoAdapter : INotifyDataErrorInfo
    {
        private readonly ValidationHelper _validator;

        public NotifyDataErrorInfoAdapter(ValidationHelper validator)
        {
            _validator = validator;
            _validator.ResultChanged += (s, e) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(e.Target as string));
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => !_validator.GetResult().IsValid;

        public IEnumerable GetErrors(string propertyName) =>
            string.IsNullOrEmpty(propertyName) ? _validator.GetResult().ErrorList : _validator.GetResult(propertyName).ErrorList;
    }
}
