/*
 * Lists three area choices: outside, inside, or all.
 */
namespace DiversityRemastered.Monsters
{
    public enum AreaType
    {
        Outside,
        Inside,
        All,
    }
}
