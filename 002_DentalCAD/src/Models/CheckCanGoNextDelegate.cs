/*
 * Defines a parameterless asynchronous check returning a boolean through a Task.
 */
using System.Threading.Tasks;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;

namespace Dental.CAD.Models
{
    public delegate Task<bool> CheckCanGoNextDelegate();
}
