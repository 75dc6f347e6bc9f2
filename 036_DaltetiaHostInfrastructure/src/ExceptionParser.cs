using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Daltetia.Host.Infrastructure
{
    public static class ExceptionParser
    {
        /// <summary>
        /// Walks a (possibly nested) MEF composition failure and returns its leaf
        /// causes - the real exceptions ("Could not find a parameterless
        /// constructor", "Object reference not set ...") rather than the
        /// composition wrappers. Returns an empty list when the exception chain
        /// carries no composition failure.
        /// </summary>
        public static IReadOnlyList<Exception> FindCompositionRootCauses(Exception exception)
        {
            var rootCauses = new List<Exception>();

            // Only the first CompositionException down the InnerException chain is walked.
            // Wrappers outside it are skipped.
            var compositionException = FirstCompositionExceptionInChain(exception);

            if (compositionException != null)
            {
                // One key set serves the whole walk, so a cause reached through several
                // composition errors is reported once.
                AddErrorRootCauses(compositionException, rootCauses, new HashSet<string>());
            }
            
            return rootCauses;
        }

        private static CompositionException FirstCompositionExceptionInChain(Exception exception)
        {
            // MEF may surface part-construction failures as a wrapped inner exception.
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current is CompositionException compositionException)
                {
                    return compositionException;
                }
            }

            return null;
        }

        private static void AddErrorRootCauses(CompositionException root, List<Exception> rootCauses, HashSet<string> seenKeys)
        {
            // Depth-first leaf walk over a stack. Children are pushed in reverse
            // so the causes still come out in their original order.
            var stack = new Stack<Exception>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                Exception current = stack.Pop();

                // Anything that is not a CompositionException is a leaf.
                if (!(current is CompositionException composition))
                {
                    AddUnique(rootCauses, seenKeys, current);

                    continue;
                }

                // Errors without an exception are dropped. Nested CompositionExceptions revealed
                // by unwrapping are pushed and expanded later.
                List<Exception> causes = composition.Errors
                    .Select(error => UnwrapCompositionWrappers(error.Exception))
                    .Where(cause => cause != null)
                    .ToList();

                if (causes.Count == 0)
                {
                    // A composition exception with no usable inner cause is itself a root cause.
                    AddUnique(rootCauses, seenKeys, composition);

                    continue;
                }

                for (int i = causes.Count - 1; i >= 0; i--)
                {
                    stack.Push(causes[i]);
                }
            }
        }

        private static Exception UnwrapCompositionWrappers(Exception exception)
        {
            Exception current = exception;

            // Peeling stops at the last wrapper when it has no inner exception, and that wrapper
            // becomes the cause.
            while (
                (current is ComposablePartException || current is TargetInvocationException)
                && current.InnerException != null
            )
            {
                current = current.InnerException;
            }

            return current;
        }

        private static void AddUnique(List<Exception> rootCauses, HashSet<string> seenKeys, Exception rootCause)
        {
            if (seenKeys.Add(RootCauseKey(rootCause)))
            {
                rootCauses.Add(rootCause);
            }
        }

        /// <summary>
        /// The key joins type and message for each level of the inner chain, then the declaring
        /// type and method of each frame. Two NullReferenceExceptions from different constructors
        /// get different keys.
        /// </summary>
        private static string RootCauseKey(Exception rootCause)
        {
            var builder = new StringBuilder();

            for (Exception current = rootCause; current != null; current = current.InnerException)
            {
                builder.Append(current.GetType().FullName).Append(": ").Append(current.Message).Append('\n');
            }

            // The message chain alone cannot tell apart causes of the same type
            // and message; the originating frames name the enclosing member.
            StackFrame[] frames = new StackTrace(rootCause, false).GetFrames();

            // An exception that was never thrown has no frames, so its key is the message chain
            // alone.
            if (frames != null)
            {
                foreach (StackFrame frame in frames)
                {
                    MethodBase method = frame.GetMethod();

                    if (method == null)
                    {
                        continue;
                    }

                    builder.Append("at ").Append(method.DeclaringType?.FullName).Append('.').Append(method.Name).Append('\n');
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Follows only the first error at each level. It returns something other than the argument
        /// only when a ComposablePartException with a non-composition inner exception is found.
        /// </summary>
        public static Exception UnwrapCompositionException(Exception exception)
        {
            if (!(exception is CompositionException compositionException))
            {
                return exception;
            }

            CompositionException current = compositionException;

            while (current != null)
            {
                CompositionError first = current.Errors.FirstOrDefault();

                if (first == null)
                {
                    break;
                }

                Exception inner = first.Exception;

                if (inner == null)
                {
                    break;
                }

                // When the inner is still a ComposablePartException chain, keep peeling layers.
                if (inner is ComposablePartException cpe && cpe.InnerException != null)
                {
                    if (!(cpe.InnerException is CompositionException nextComposition))
                    {
                        return inner.InnerException ?? exception;
                    }

                    inner = nextComposition;
                }

                // Any other inner exception ends the walk, and the original exception is returned.
                current = inner as CompositionException;
            }

            return exception;
        }
    }
}
