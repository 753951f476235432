/*
 * Walks a WPF visual tree and runs each binding's validation rules against the current value of
 * every locally set, data-bound property. Each failure is marked on the binding expression, so the
 * usual validation error display appears. The walk does not stop at the first failure, so every
 * invalid binding in the tree gets marked. Returns false when any rule on the element or its
 * descendants fails.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ZENVOFEN.Utility
{
    public static class Validator
    {
        public static bool IsValid(DependencyObject parent)
        {
            // Validate all the bindings on the parent
            bool bValid = true;
            // Only local values are enumerated, so values that come from styles or defaults are
            // never checked.
            LocalValueEnumerator localValues = parent.GetLocalValueEnumerator();
            while (localValues.MoveNext())
            {
                LocalValueEntry entry = localValues.Current;
                if (BindingOperations.IsDataBound(parent, entry.Property))
                {
                    // GetBinding yields only plain Binding objects, so other binding kinds are
                    // skipped by the null test.
                    Binding binding = BindingOperations.GetBinding(parent, entry.Property);
                    if (binding != null)
                    {
                        foreach (ValidationRule rule in binding.ValidationRules)
                        {
                            // The rule receives the property's current value and a null culture.
                            ValidationResult result = rule.Validate(parent.GetValue(entry.Property), null);
                            if (!result.IsValid)
                            {
                                BindingExpression expression
                                  = BindingOperations.GetBindingExpression(parent, entry.Property);
                                Validation.MarkInvalid(expression, new ValidationError(rule, expression, result.ErrorContent, null));
                                bValid = false;
                            }
                        }
                    }
                }
            }

            // Validate all the bindings on the children
            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
            {
                if (!IsValid(VisualTreeHelper.GetChild(parent, i)))
                {
                    bValid = false;
                }
            }

            return bValid;
        }
    }
}
