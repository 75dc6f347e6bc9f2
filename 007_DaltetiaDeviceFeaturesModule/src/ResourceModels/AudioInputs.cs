namespace Daltetia.Device.Features.Module.ResourceModels
{
    /// <summary>
    /// The audio input sources the input matrix shows; InputMatrixColourConverter compares bound
    /// int values with these members.
    /// </summary>
    internal enum AudioInputs
    {
        None,
        Analog,
        AES,
        Dante1
    }
}
