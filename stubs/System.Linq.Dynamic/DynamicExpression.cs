// Stand-in for the System.Linq.Dynamic parser: hands on to System.Linq.Dynamic.Core.
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace System.Linq.Dynamic
{
    public static class DynamicExpression
    {
        public static LambdaExpression ParseLambda(ParameterExpression[] parameters, Type resultType, string expression)
        {
            return DynamicExpressionParser.ParseLambda(parameters, resultType, expression);
        }
    }
}
