/*
 * Declares one parameterless Execute method with no result for implementers to supply.
 */
namespace Daltetia.Branding
{
    public interface IBrandingBootstrapper
    {
        void Execute();
    }
}
