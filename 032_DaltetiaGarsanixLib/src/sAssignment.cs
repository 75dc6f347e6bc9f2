namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// One assignment of a method (cMethod.AlAssignments).
    /// </summary>
    public struct sAssignment
    {
    }
}
