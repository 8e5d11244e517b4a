/*
 * Two variants, with Consumer as 0 and so the default value.
 */
namespace BrariRo.Model
{
    public enum VantageType
    {
        Consumer,
        Commercial
    }
}
