/*
 * Turns a search expression into a list of predicates over VirtualDeviceInfoBase and tests items
 * against them. The constructor parses each term once into an evaluator, and Parse returns true
 * only if every evaluator does, so terms combine with AND. Terms written as operator:value filter
 * one property, a few bare keywords filter flags, and any other word matches by case-insensitive
 * substring. Several filters only take effect while a debugger is attached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Daltetia.Branding;

namespace Daltetia.Devices.Explorer.Module.Providers
{
    internal sealed class SearchVirtualDeviceInfoProvider
    {
        /// <summary>
        /// Filled once by the constructor. An empty list makes Parse return true for every item,
        /// since All over no elements is true.
        /// </summary>
        private List<Func<VirtualDeviceInfoBase, bool>> _evaluators;

        public bool Parse(VirtualDeviceInfoBase item)
        {            
            // ToList forces every evaluator to run before All checks the results, so evaluation
            // does not stop at the first false.
            return _evaluators.Select(evaluator => evaluator(item)).ToList().All(i=>i);
        }

        public SearchVirtualDeviceInfoProvider(string searchExpression)
        {
            _evaluators = new List<Func<VirtualDeviceInfoBase, bool>>();

            // Splitting on single spaces yields empty terms for repeated spaces. An empty term
            // falls to the default case, where IndexOf with an empty string returns 0, so it
            // matches every item.
            List<string> terms = searchExpression.Split(' ').Select(i => i.Trim()).ToList();

            foreach (string term in terms)
            {
                if (term.Contains(":"))
                {
                    // Only the first two pieces are used, so "ip:2:9" reads as ip and 2.
                    // Lowercasing makes operator names case-insensitive. A term such as "ip:"
                    // gives an empty value that fails to parse and adds no evaluator.
                    string[] operatorTermBreakdown = term.Split(":".ToCharArray());
                    var @operator = operatorTermBreakdown[0].ToLower();
                    var rhs = operatorTermBreakdown[1].ToLower();

                    // An unrecognised operator adds nothing, so that term does not narrow the
                    // results. For example, "ip:2 op:4" yields two evaluators: InputChannelCount
                    // == 2 and OutputChannelCount == 4.
                    switch (@operator)
                    {
                        case "inputs":
                        case "ip":
                        {
                            if (int.TryParse(rhs, out int inputChannelsCount))
                            {
                                _evaluators.Add(item => item.InputChannelCount == inputChannelsCount);
                            }
                            break;
                        }
                        case "outputs":
                        case "op":
                        {
                            if (int.TryParse(rhs, out int outputChannelsCount))
                            {
                                _evaluators.Add(item => item.OutputChannelCount == outputChannelsCount);
                            }
                            break;
                        }
                        case "model":
                        case "m":
                        {
                            // The debugger is checked at construction, so this filter is kept or
                            // dropped for the whole life of this instance.
                            if (Debugger.IsAttached)
                            {
                                if (int.TryParse(rhs, out int modelNumber))
                                {                                    
                                    _evaluators.Add(item => item.ModelNumber == modelNumber);
                                }
                            }
                            break;
                        }
                        case "interface":
                        case "if":
                        case "i":
                        {
                            if (Debugger.IsAttached)
                            {
                                if (int.TryParse(rhs, out int interfaceNo))
                                {
                                    _evaluators.Add(item => item.InterfaceNo == interfaceNo);
                                }
                            }
                            break;
                        }
                        case "name":
                        case "n":
                        {
                            _evaluators.Add(item => item.ModelName.IndexOf(rhs,
                                                        StringComparison.CurrentCultureIgnoreCase) >= 0);
                            break;
                        }                            
                        case "a":
                        case "arc":
                        case "architecture":
                        {
                            if (Debugger.IsAttached)
                            {
                                // A value that does not parse as a DeviceArchitecture adds no
                                // evaluator.
                                if (Enum.TryParse(rhs, out DeviceArchitecture archectured))
                                {
                                    _evaluators.Add(item => item.Architecture == archectured);
                                }
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Bare terms are compared as typed, without lowercasing, so "Dante" is not a
                    // keyword and goes to the default substring match.
                    switch (term)
                    {
                        case "dan":
                        case "dant":
                        case "dante":
                        {
                            _evaluators.Add(item => item.IsDanteInstalled);
                            break;
                        }
                        case "start":
                        case "startup":
                        {
                            if (Debugger.IsAttached)
                            {
                                _evaluators.Add(item => item.AddOnDbugStartup > 0);
                            }
                            break;
                        }
                        default:
                        {
                            // Each foreach iteration has its own term variable, so every lambda
                            // keeps its own word. Unlike the operator cases, Debugger.IsAttached
                            // is checked each time the lambda runs.
                            _evaluators.Add(item =>
                            {
                                if (item.ModelName.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                {
                                    return true;
                                }
                                if (Debugger.IsAttached)
                                {
                                    // Numeric fields are matched as text, so "12" also matches
                                    // interface 112.
                                    if (item.InterfaceNo.ToString().IndexOf(term, StringComparison.CurrentCultureIgnoreCase) >=  0)
                                    {
                                        return true;
                                    }
                                    if (item.ModelNumber.ToString().IndexOf(term, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                    {
                                        return true;
                                    }
                                    if (item.Architecture.ToString().IndexOf(term, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                    {
                                        return true;
                                    }
                                }
                                return false;
                            });
                        }
                        break;
                    }
                }

            }          
        }
    }
}
