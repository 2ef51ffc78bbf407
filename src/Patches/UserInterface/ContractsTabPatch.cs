/*
 * Lets contracts use ships of 10 and 12 modules. A ContractsTab constructor postfix resets any
 * ship size outside the extended set to 4. A Dropdown<int>.SetOptions prefix swaps the exact list
 * 2, 4, 6, 8 for one that adds 10 and 12. A prefix on GetTradeEstimateForShipSize handles only 10
 * and 12 itself: it reads per-product module capacities from the manager's private field and
 * doubles them. It then splits the modules between import and export, asks the manager for the
 * resulting stats and writes them into the manager's private estimate cache. When reflection
 * fails, the code falls back to defaults or skips the cache write, and logs a warning if an
 * exception was thrown.
 */
using HarmonyLib;
using Mafi;
using System;
using System.Linq;
using System.Collections.Generic;
using Mafi.Core.World.Contracts;
using Mafi.Core.Products;
using Mafi.Unity.Ui.Trading;
using Mafi.Unity.Ui.MessagesWindow;
using Mafi.Unity.Ui.World.WorldMapWindow;
using Mafi.Core.Economy;
using Mafi.Unity.UiToolkit.Library;
using Mafi.Collections;
using Mafi.Unity.Ui;
using Mafi.Base;
using Mafi.Unity.UiToolkit;

namespace IndustrialExpansion.Patches.UserInterface {
    [HarmonyPatch(typeof(ContractsTab), MethodType.Constructor,
        new Type[]{
            typeof(UiContext), typeof(ContractsManager),
            typeof(SourceProductsAnalyzer), typeof(Mafi.Unity.Ui.MessagesWindow.Controller), typeof(Mafi.Unity.Ui.World.WorldMapWindow.Controller)
        })]
    [HarmonyPatchCategory("ContractsTabPatch")]
    public static class ContractsTabPatch {
        [HarmonyPostfix]
        public static void ConstructorPostfix(ref int ___m_shipSize) {
            // Example: a size of 12 is kept, while 0 or 14 is replaced by 4.
            var isValidShipSize = new int[] { 2, 4, 6, 8, 10, 12 }.Contains(___m_shipSize);
            if (!isValidShipSize) {
                ___m_shipSize = 4;
            }
        }
    }

    // Patch to ensure our dropdown has our ship size options
    [HarmonyPatch(typeof(Dropdown<int>), nameof(Dropdown<int>.SetOptions), new[] { typeof(int[]) })]
    [HarmonyPatchCategory("ContractsTabPatch")]
    public static class DropdownSetOptionsPatch {
        [HarmonyPrefix]
        public static void SetOptionsPrefix(ref int[] options) {
            // Matches only the exact four-value list, so dropdowns with any other options pass
            // through unchanged.
            var isOriginalOptions = options != null && options.Length == 4 &&
                                   options.SequenceEqual(new int[] { 2, 4, 6, 8 });
            if (isOriginalOptions) {
                options = new int[] { 2, 4, 6, 8, 10, 12 };
            }
        }
    }

    [HarmonyPatch(typeof(ContractsManager), nameof(ContractsManager.GetTradeEstimateForShipSize))]
    [HarmonyPatchCategory("ContractsTabPatch")]
    public static class ContractsManagerPatch {
        /// <summary>
        /// Sizes handled here; every other count falls through to the original method.
        /// </summary>
        private static readonly int[] SupportedModuleCounts = new[] { 10, 12 }; // supported sizes ie to return our own method instead

        [HarmonyPrefix]
        public static bool Prefix(
            ContractsManager __instance,
            ContractProto contract,
            int modulesCount,
            out Quantity maxToImport,
            out Quantity maxToExport) {
            // Out parameters must be assigned even when the original method then runs and sets
            // them itself.
            maxToImport = Quantity.Zero;
            maxToExport = Quantity.Zero;

            bool supported = Array.IndexOf(SupportedModuleCounts, modulesCount) >= 0;
            if (!supported)
                return true; // run original method for other sizes

            // Get module capacities
            var moduleCapImport = GetModuleCapacity(__instance, contract.ProductToBuy.Type, 500.Quantity());
            var moduleCapExport = GetModuleCapacity(__instance, contract.ProductToPayWith.Type, 500.Quantity());
            // scaling
            Percent capacityMultiplier = 200.Percent();
            moduleCapImport = moduleCapImport.ScaledBy(capacityMultiplier);
            moduleCapExport = moduleCapExport.ScaledBy(capacityMultiplier);

            // Allocation (generic, but validated values for 10/12 expected)
            ComputeEstimate(__instance, contract, modulesCount, moduleCapImport, moduleCapExport, out maxToImport, out maxToExport);

            // Insert to cache
            TryInsertIntoCache(__instance, contract, modulesCount, maxToImport, maxToExport);

            return false; // skip original
        }

        // Use reflection to obtain m_modulesCapacities (private) and then fetch the proper dictionary method at runtime.
        private static Quantity GetModuleCapacity(ContractsManager instance, ProductType productType, Quantity fallback) {
            // Finds m_modulesCapacities by reflection and calls its TryGetValue, using the
            // dictionary's value type as the out parameter. A missing field, a null value or a
            // missing method returns the fallback; a non-generic field type also ends in the
            // fallback, through the caught exception.
            try {
                var managerType = typeof(ContractsManager);
                var fi = managerType.GetField("m_modulesCapacities",
                                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (fi == null) return fallback;

                var raw = fi.GetValue(instance);
                if (raw == null) return fallback;

                // Found the type of dictionary !!!
                var valueType = fi.FieldType.GetGenericArguments()[1];

                // Search method
                var method = raw.GetType().GetMethod("TryGetValue",
                                        new[] { typeof(ProductType), valueType.MakeByRefType() });
                if (method == null) return fallback;

                // After Invoke, args[1] holds the out value written by TryGetValue.
                var args = new object[] { productType, null };
                // Only a found Quantity is returned; any other value type also yields the
                // fallback.
                if ((bool)method.Invoke(raw, args) && args[1] is Quantity q)
                    return q;
            }
            catch (Exception ex) {
                Log.Warning($"[IndustrialExpansion] GetModuleCapacity failed for {productType}: {ex.Message}");
            }
            return fallback;
        }

        private static void ComputeEstimate(
            ContractsManager instance,
            ContractProto contract,
            int modulesCount,
            Quantity perImportModule,
            Quantity perExportModule,
            out Quantity maxToImport,
            out Quantity maxToExport)
        {
            // debt / surplus model:
            int remainingModules = modulesCount;
            Quantity surplus = Quantity.Zero; 
            int modulesForImport = 0;

            // Each pass gives one module to export and turns its load into an import debt of
            // perExport × toBuy / QuantityToPayWith. The inner loop pays that debt from leftover
            // import space or by turning another module into an import module. Example: 10
            // modules, both capacities 1000, toBuy 50 and QuantityToPayWith 100 give a debt of
            // 500. Import modules are added on passes 1, 3 and 5, and pass 7 ends with its debt
            // unpaid because modules have run out, so 3 modules go to import and 7 to export.
            while (remainingModules > 0) {
                remainingModules--;
                Quantity toBuy = instance.GetToBuy(contract);
                // Guards the division below, where a zero payment quantity would divide by zero.
                Assert.That(contract.QuantityToPayWith.Value).IsNotZero();
                Quantity debt = new Quantity((perExportModule.Value * toBuy.Value) / contract.QuantityToPayWith.Value);
                while (debt.IsPositive && (surplus.IsPositive || remainingModules > 0))
                    if (surplus.IsPositive) {
                        Quantity used = debt.Min(surplus);
                        surplus -= used;
                        debt -= used;
                    } else {
                        modulesForImport++;
                        remainingModules--;
                        Quantity used = perImportModule.Min(debt);
                        debt -= used;
                        // Unused space in the new import module becomes surplus for later passes.
                        surplus += perImportModule - used;
                    }
            }

            // Totals are whole modules times capacity: 3000 import and 7000 export in the example
            // above.
            Quantity importQty = modulesForImport * perImportModule;
            Quantity exportQty = (modulesCount - modulesForImport) * perExportModule;

            instance.GetContractStatsForCapacities(contract, importQty, exportQty, 
                                                  out maxToExport, out maxToImport);
        }

        // Insert caches, reflection
        private static void TryInsertIntoCache(ContractsManager instance, ContractProto contract, int modulesCount, Quantity maxToImport, Quantity maxToExport) {
            // Reaches the private m_contractsEstimatesCache, which is keyed by contract and holds
            // a Lyst of the private ContractEstimateData. It appends a new entry built from the
            // module count and both estimates, reusing the contract's list when one exists and
            // otherwise creating one and adding it to the cache. A missing field, type or method
            // makes it return quietly, and exceptions are logged.
            try {
                var managerType = typeof(ContractsManager);
                var cacheField = managerType.GetField("m_contractsEstimatesCache",
                                      System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (cacheField == null) return;
                var cache = cacheField.GetValue(instance);
                if (cache == null) return;
                var cacheType = cache.GetType();

                // Discover nested type ContractEstimateData (may be private)
                var nested = managerType.GetNestedType("ContractEstimateData", System.Reflection.BindingFlags.NonPublic);
                if (nested == null) return;

                // Create generic List<nested>
                var listType = typeof(Lyst<>).MakeGenericType(nested);
                // Looks for a TryGetValue whose by-ref list argument matches the cache's value
                // type.
                var tryGet = cacheType.GetMethod("TryGetValue", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null,
                                                 new[] { typeof(ContractProto), listType.MakeByRefType() }, null);
                if (tryGet == null) return;

                // prepare args
                var args = new object[] { contract, null };
                object listObj;
                if ((bool)tryGet.Invoke(cache, args) && args[1] != null) {
                    listObj = args[1];
                } else {
                    // create new list instance and add
                    listObj = Activator.CreateInstance(listType);
                    // call Add(ContractProto, listObj) via reflection
                    var addDict = cacheType.GetMethod("Add", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null,
                                                     new[] { typeof(ContractProto), listType }, null);
                    addDict?.Invoke(cache, new object[] { contract, listObj });
                }

                // construct nested instance of nested(modulesCount, maxToImport, maxToExport)
                var nestedInstance = Activator.CreateInstance(nested, new object[] { modulesCount, maxToImport, maxToExport });
                // call listObj.Add(nestedInstance) via explicit list Add method
                var addList = listObj.GetType().GetMethod("Add", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
                                                          new[] { nested }, null);
                addList?.Invoke(listObj, new object[] { nestedInstance });
            }
            catch (Exception ex) {
                Log.Warning($"[IndustrialExpansion] TryInsertIntoCache failed: {ex.Message}");
            }
        }
    }
}
