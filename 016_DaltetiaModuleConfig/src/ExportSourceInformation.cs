namespace Daltetia.ModuleConfig
{
}
