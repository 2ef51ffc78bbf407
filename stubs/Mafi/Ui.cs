// Stand-in for the game: the parts of the user interface that the contracts patch names. Nothing is drawn.
using System;
using System.Runtime.CompilerServices;
using Mafi.Core.Economy;
using Mafi.Core.World.Contracts;
using Mafi.Unity.Ui;
using Mafi.Unity.UiToolkit.Library;

namespace Mafi.Unity.Ui
{
    public class UiContext
    {
        /// <summary>The ship size that the player picked last in the contracts tab.</summary>
        public int LastContractsShipSize { get; set; } = 4;
    }
}

namespace Mafi.Core.Economy
{
    public class SourceProductsAnalyzer
    {
    }
}

namespace Mafi.Unity.Ui.MessagesWindow
{
    public class Controller
    {
    }
}

namespace Mafi.Unity.Ui.World.WorldMapWindow
{
    public class Controller
    {
    }
}

namespace Mafi.Unity.UiToolkit.Library
{
    public class Dropdown<T>
    {
        public T[] Options { get; private set; } = Array.Empty<T>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetOptions(T[] options) => Options = options;
    }
}

namespace Mafi.Unity.Ui.Trading
{
    /// <summary>The tab where the player picks a ship size and sees the trade estimates of contracts.</summary>
    public class ContractsTab
    {
        private int m_shipSize;

        public ContractsTab(UiContext context, ContractsManager contractsManager, SourceProductsAnalyzer sourceProductsAnalyzer,
            MessagesWindow.Controller messagesController, World.WorldMapWindow.Controller worldMapController)
        {
            m_shipSize = context.LastContractsShipSize;
            ShipSizeDropdown = new Dropdown<int>();
            ShipSizeDropdown.SetOptions(new[] { 2, 4, 6, 8 });
        }

        public int ShipSize => m_shipSize;
        public Dropdown<int> ShipSizeDropdown { get; }
    }
}
