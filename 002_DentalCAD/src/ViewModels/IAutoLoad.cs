/*
 * Marks a type offering one parameterless asynchronous load operation.
 */
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels
{
    public interface IAutoLoad
    {
        Task AutoLoadAsync();
    }
}
