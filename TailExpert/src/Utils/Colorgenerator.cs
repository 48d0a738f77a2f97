/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace TailExpert.Utils
{
    class Colorgenerator
    {
        public Colorgenerator()
        {
        }
    }
}
