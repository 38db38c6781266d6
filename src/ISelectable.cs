/*
 * Hooks an object implements to react to being selected and deselected.
 */
namespace Brinetor
{
    public interface ISelectable
    {
        void OnSelect();

        void OnDeSelect();
    }
}
