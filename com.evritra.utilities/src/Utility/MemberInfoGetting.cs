using System;
using System.Linq.Expressions;

namespace com.evritra.utilities.Utility
{
    public static class MemberInfoGetting
    {
        /// <summary>
        /// The name of the variable, field or property that the lambda reads, e.g. "lang" for () => lang.
        /// </summary>
        public static string GetMemberName<T>(Expression<Func<T>> memberExpression)
        {
            return ((MemberExpression)memberExpression.Body).Member.Name;
        }
    }
}
