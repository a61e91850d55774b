/*
 * Empty base type from which the bill model classes derive.
 */
namespace lordetra.Model
{
    public class BaseModel
    {
    }
}
