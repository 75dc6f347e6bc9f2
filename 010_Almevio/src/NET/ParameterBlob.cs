/*
 * Carries object number, method, layer, data type and raw bytes as plain settable properties.
 */
namespace Almevio.NET;

// represents a blob parameter
class ParameterBlob : IParameterBlob {

    public int objectNum {get; set;}
    public int method {get; set;}
    public int layer {get; set;}
    public int dataType {get; set;}
    public byte[] blobData {get; set;}

}
