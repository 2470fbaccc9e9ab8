namespace Melbenex
{
    public partial class JSIHTTP : JSIModule
    {
    }
}
