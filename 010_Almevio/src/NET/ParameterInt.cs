/*
 * Carries object number, method, layer, data type and one integer value as plain settable
 * properties.
 */
namespace Almevio.NET;

// represents an int parameter
class ParameterInt : IParameterInt {

    public int objectNum {get; set;}
    public int method {get; set;}
    public int layer {get; set;}
    public int dataType {get; set;}
    public int value {get; set;}

}
