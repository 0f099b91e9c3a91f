/*
 * Lifecycle contract for view models: Load, Unload, Clear and UpdateData, plus the Dispatcher used
 * for work on the UI thread.
 */
using System.Windows.Threading;

namespace DorvaRel.Interfaces.ViewModels
{
    public interface IViewModel
    {
        void UpdateData();

        Dispatcher Dispatcher { get; }

        void Clear();

        void Load();

        void Unload();
    }
}
