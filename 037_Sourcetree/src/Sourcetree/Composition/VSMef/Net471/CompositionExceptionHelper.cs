/*
 * Reports MEF composition failures by walking the exception tree and writing each recognized
 * exception to the console and the application logger. HandleException is the entry point: it
 * tries a composition failure first, then a reflection type-load failure. A composition failure
 * passes its inner exception to the aggregate handler. That handler sends each entry to the
 * reflection and part-discovery handlers, which in turn pass loader exceptions down to the
 * type-load and missing-file handlers. Each handler returns false when the exception is not its
 * type, null included, so calls can be chained with ||.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Composition;
using Microsoft.VisualStudio.Composition.Reflection;
using SourceTree.Logging;

namespace Sourcetree.Composition.VSMef.Net471
{
    public class CompositionExceptionHelper
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(CompositionExceptionHelper));

        private static bool HandleCompositionFailedException(Exception ex)
        {
            if (ex is CompositionFailedException cfex)
            {
                string message = string.Format("CompositionException [{0}]", cfex.Message);
                System.Diagnostics.Trace.WriteLine(message);
                Console.WriteLine(message);
                Console.WriteLine(cfex.StackTrace);
                Logger.LogError(message, cfex);
                // Errors is a collection of collections; both levels are flattened so each error
                // message is written to the console and the logger.
                cfex.Errors?.ToList().ForEach(stack => stack.ToList().ForEach(e =>
                {
                    Console.WriteLine(e.Message);
                    Logger.LogError(e.Message);
                }));
                // Called only for its output; an inner exception that is not an AggregateException
                // is ignored.
                HandleAggregateException(cfex.InnerException);

                return true;
            }

            return false;
        }

        private static bool HandleAggregateException(Exception ex)
        {
            if (ex is AggregateException aex)
            {
                Logger.LogError(aex, "Aggregate Exception:");
                Console.WriteLine(aex.Message);
                // The predicate returns true for every inner exception, so Handle treats all of
                // them as handled and never rethrows.
                aex?.Handle((aggei) =>
                {
                    if (HandleReflectionTypeLoadException(aggei) || HandlePartDiscoveryException(aggei))
                    {
                        return true;
                    }
                    Logger.LogError(aggei, "Inner Exception:");
                    Console.WriteLine(aggei.Message);
                    return true;
                });

                return true;
            }

            return false;
        }

        private static bool HandlePartDiscoveryException(Exception ex)
        {
            if (ex is PartDiscoveryException pdex)
            {
                Logger.LogError(pdex, "PartDiscoveryException:");
                Console.WriteLine(pdex.Message);
                // Only a ReflectionTypeLoadException inner exception adds detail; any other inner
                // exception is not written out.
                HandleReflectionTypeLoadException(pdex.InnerException);

                return true;
            }

            return false;
        }


        private static bool HandleReflectionTypeLoadException(Exception ex)
        {
            if (ex is ReflectionTypeLoadException rfex)
            {
                // Entries of LoaderExceptions that match neither handler, null ones included, are
                // passed over without output.
                foreach (var loaderExceptions in rfex.LoaderExceptions)
                {
                    if (HandleTypeLoadException(loaderExceptions) || HandleFileNotFoundException(loaderExceptions))
                    {
                        continue;
                    }
                }
                Logger.LogError(rfex, "ReflectionTypeLoadException:");
                Console.WriteLine(rfex.Message);
                return true;
            }

            return false;
        }

        private static bool HandleFileNotFoundException(Exception ex)
        {
            if (ex is FileNotFoundException fex)
            {
                StringBuilder sb = new StringBuilder();
                // The fusion log is added only when the exception carries one.
                if (!string.IsNullOrEmpty(fex.FusionLog))
                {
                    sb.AppendLine("Fusion Log:");
                    sb.AppendLine(fex.FusionLog);
                    sb.AppendLine();
                    Console.WriteLine(sb);
                    Logger.LogError(fex, sb.ToString());
                }

                Console.WriteLine(sb);
                Logger.LogError(fex, sb.ToString());
                return true;
            }

            return false;
        }


        private static bool HandleTypeLoadException(Exception ex)
        {
            if (ex is TypeLoadException tlex)
            {
                Console.WriteLine(tlex.Message);
                Logger.LogError(tlex, "TypeLoadException:");
                return true;
            }

            return false;
        }

        public static bool HandleException(Exception exception)
        {
            // A true result tells the caller the exception was already written out, so it can skip
            // its own generic log.
            if (HandleCompositionFailedException(exception) || HandleReflectionTypeLoadException(exception))
            {
                return true;
            }

            return false;
        }
    }
}
