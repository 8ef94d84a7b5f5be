// Stand-in for the URF.Core.EF.Trackable package, which no registry here serves: only the base
// class that the data model's entities derive from. Nothing calls a member of it.
namespace URF.Core.EF.Trackable
{
    public abstract class Entity
    {
    }
}
