/*
 * Empty class with no members; runtime managers pass an instance to each component's Init.
 */
namespace BrivaTec
{
    public class AppConfigObject
    {
    }
}
