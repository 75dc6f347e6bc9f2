/*
 * Exports the decorated part to MEF as an IEqPasteProvider, and exposes the clipboard object type
 * and the target DSP model type as metadata for choosing a provider.
 */
using System;
using System.ComponentModel.Composition;

namespace Daltetia.TuneDriveModule.Module.Providers
{
  [MetadataAttribute]
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
  [System.Diagnostics.DebuggerStepThrough]
  public class EqPastePolicyAttribute : ExportAttribute, IEqPastePolicyAttributeMetaData
  {
    public EqPastePolicyAttribute(Type clipboardDataObjectType, Type targetType) : base(typeof(IEqPasteProvider))
    {
      // Only the input and output DSP model interfaces are accepted as targets, and any other type
      // throws when the attribute is constructed.
      if (targetType != typeof(Daltetia.Data.IInputDspModel) && targetType != typeof(Daltetia.Data.IOutputDspModel))
      {
        throw new InvalidOperationException();
      }
      ClipboardDataObjectType = clipboardDataObjectType;
      TargetType = targetType;
    }

    public Type ClipboardDataObjectType { get; }

    public Type TargetType { get; }
  }
}
