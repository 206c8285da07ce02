// Replaces the maker's utility library (EngineUtils): an object that accepts a visitor.
namespace EngineUtils;

public interface ICanBeVisited<in TVisitor>
{
    void Accept(TVisitor visitor);
}
