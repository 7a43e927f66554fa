/*
 * Write-only flag that sets whether a view model is active.
 */
namespace IxsaZo.ViewModels
{
    public interface IActivatingViewModel
    {
        bool Active { set; }
    }
}
