// Stand-in for WELNEVEL.SystemEx, which can't be had: only the members the program calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace WELNEVEL.SystemEx
{
    public static class PropertyChangedEx
    {
        /// <summary>
        /// Raises PropertyChanged for the property the lambda reads, with the object it reads it
        /// from as sender, e.g. PropertyChanged.Raise(() => Name).
        /// </summary>
        public static void Raise<T>(this PropertyChangedEventHandler handler, Expression<Func<T>> property)
        {
            if (handler == null)
            {
                return;
            }
            var member = (MemberExpression)property.Body;
            object sender = Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            handler(sender, new PropertyChangedEventArgs(member.Member.Name));
        }
    }
}
