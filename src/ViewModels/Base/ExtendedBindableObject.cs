/*
 * Lets subclasses raise a property-change notification from a lambda such as () => IsBusy, reading
 * the member name from the expression tree and passing it to BindableObject's OnPropertyChanged.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

using Xamarin.Forms;

namespace zenvevan.ViewModels.Base
{
    public class ExtendedBindableObject : BindableObject
    {
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = GetMemberInfo(property).Name;
            OnPropertyChanged(name);
        }

        private MemberInfo GetMemberInfo(Expression expression)
        {
            MemberExpression operand;
            LambdaExpression lambdaExpression = (LambdaExpression)expression;
            // A body wrapped in a conversion, as when T is object and the property a value type,
            // is unwrapped to reach the member access; any other body shape fails the cast.
            if (lambdaExpression.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression)(lambdaExpression.Body);
                operand = (MemberExpression)(unaryExpression.Operand);
            }
            else
                operand = (MemberExpression)lambdaExpression.Body;
            return operand.Member;
        }
    }
}
