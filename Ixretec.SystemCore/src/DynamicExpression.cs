using System;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;


namespace Ixretec.SystemCore {
    /// <summary> Allows dynamic parsing of string expression to a C# function, and provides a compilation result for any build errors.  </summary>
    public static class DynamicExpression
    {
        /// <summary>
        /// Parses a string expression to a function.
        /// </summary>
        /// <typeparam name="T"> The type of the parameter for the function. </typeparam>
        /// <typeparam name="TResult"> The type of the result from the function. </typeparam>
        /// <param name="expression"> The string expression to parse. </param>
        /// <param name="variableName"> The name of the function's parameter as it will be represented in the string expression. </param>
        /// <param name="error"> Any build errors that occurred. </param>
        public static Func<T, TResult> ParseFunction<T, TResult>(string expression, string variableName, out string error)
        {
            // Null on success; on failure it holds the exception message and the method returns
            // null.
            error = null;

            try
            {
                ParameterExpression parameter = Expression.Parameter(typeof(T), variableName);
                // The cast holds because ParseLambda receives exactly one parameter of type T and
                // result type TResult.
                Expression<Func<T, TResult>> lambdaExpression = (Expression<Func<T, TResult>>)System.Linq.Dynamic.DynamicExpression.ParseLambda(new ParameterExpression[] { parameter }, typeof(TResult), expression);
                // Each call compiles a new delegate, so callers should keep the result rather than
                // parse again.
                return lambdaExpression.Compile();
            }
            catch (Exception exception)
            {
                // Every exception is caught, including ones from compiling, not only parse errors.
                error = exception.Message;
                return null;
            }
        }

        /// <summary>
        /// Parses a string expression to a Predicate.
        /// </summary>
        /// <typeparam name="T"> The type of the parameter for the Predicate's target function. </typeparam>
        /// <param name="expression"> The string expression to parse. </param>
        /// <param name="variableName"> The name of the Predicate's function parameter as it will be represented in the string expression. </param>
        /// <param name="error"> Any build errors that occurred. </param>
        public static Predicate<T> ParsePredicate<T>(string expression, string variableName, out string error)
        {
            // A null result means error has been set.
            Func<T, bool> predicate = ParseFunction<T, bool>(expression, variableName, out error);

            if (predicate is null)
                return null;
            else
                return (T x) => predicate(x);
        }
    }
}
