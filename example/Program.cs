// Does the host's part and no more: loads IndustrialExpansion.dll from this program's folder, as the
// game loads a mod, starts it in the stand-in game and prints what it registered.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Game;
using Mafi.Core.Research;

var host = new GameHost();
int baseProtosCount = host.ProtosDb.All.Count;
host.StartMods(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "IndustrialExpansion.dll")));

Console.WriteLine("Prototypes registered by the mod:");
foreach (var proto in host.ProtosDb.All.Skip(baseProtosCount))
{
    Console.WriteLine($"  {proto.Id} ({proto.GetType().Name}): {proto.Strings.Name}");
    if (proto is MachineProto machine)
    {
        machine.Recipes.ToList().ForEach(recipe => Console.WriteLine(
            $"    recipe {recipe.Strings.Name}: {string.Join(", ", recipe.Inputs)} -> {string.Join(", ", recipe.Outputs)}"));
    }
    if (proto is Mafi.Core.Buildings.Cargo.Ships.CargoShipProto ship)
    {
        ship.FuelOptions.ToList().ForEach(fuel => Console.WriteLine($"    fuel {fuel.Fuel}: {fuel.FuelPerJourney} per journey, pollution {fuel.PollutionPercent}"));
    }
}
Console.WriteLine("Research nodes of the mod:");
foreach (var node in host.ProtosDb.All.Skip(baseProtosCount).OfType<ResearchNodeProto>())
{
    Console.WriteLine($"  {node.Strings.Name} (under {string.Join(", ", node.Parents)}) unlocks {string.Join(", ", node.Units)}");
}
