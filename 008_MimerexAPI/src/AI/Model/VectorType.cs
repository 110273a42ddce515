/*
 * Bit flags that select vector kinds; All (15) combines the four single-bit values 1, 2, 4 and 8.
 */
namespace Mimerex.API.AI.Model;

[Flags]
public enum VectorType
{
    None = 0,
    Communication = 1,
    Fields = 2,
    Objects = 4,
    Description = 8,
    All = 15,
}
