/*
 * Converts Antimatter and LqdDeuterium into WarpPlasma and ElectricCharge each physics frame while
 * the core is switched on. FixedUpdate reads vessel-wide totals and requires both fuels above
 * their minimums and at least one product below capacity. It then burns fixed per-second fuel
 * amounts and pushes both products into the vessel. SW_ModuleWarpCoil only checks that this module
 * exists on the vessel before charging.
 */
using System;
using UnityEngine;

namespace TrekDrive
{
    public class SW_ModuleWarpCore : PartModule
    {
        private double antiMatAmnt;
        private double antiMatMaxAmnt;
        private double matterAmnt;
        private double matterMaxAmnt;
        private double warpPlasmaAmnt;
        private double warpPlasmaMaxAmnt;
        private double ecAmnt;
        private double ecMaxAmnt;

        // Resource Name ID's
        public int antiMatID = PartResourceLibrary.Instance.GetDefinition("Antimatter").id;
        public int matterID = PartResourceLibrary.Instance.GetDefinition("LqdDeuterium").id;
        public int warpPlasID = PartResourceLibrary.Instance.GetDefinition("WarpPlasma").id;
        public int ecID = PartResourceLibrary.Instance.GetDefinition("ElectricCharge").id;

        // Resource Requirements
        [KSPField]
        public float minAntiMatter = 0.05f;
        [KSPField]
        public float minMatter = 0.05f;
        [KSPField]
        public float warpPlasmaProdRate = 10f;
        [KSPField]
        public float ecProdRate = 100f;

        // Action Toggles
        [KSPField(groupName = "CorePAW", groupDisplayName = "Warp Core Operation", guiName = "Warp Core Status", isPersistant = true, guiActive = true)]
        [UI_Toggle(disabledText = "Inactive", enabledText = "Active")]
        protected bool activateWarpCore = false;

       
        [KSPAction(guiName = "Toggle Warp Core", isPersistent = true)]
        public void ToggleWarpCore(KSPActionParam param)
        {
            if (activateWarpCore == false)
            {
                activateWarpCore = true;

            }
            else
            {
                activateWarpCore = false;
            }
        }

        public override void OnStart(StartState state)
        { 
            base.OnStart(state);
        }

        public void FixedUpdate()
        {

           // Resource consumption + production
           if (activateWarpCore == true)
            {
                vessel.GetConnectedResourceTotals(antiMatID, out antiMatAmnt, out antiMatMaxAmnt);
                vessel.GetConnectedResourceTotals(matterID, out matterAmnt, out matterMaxAmnt);
                vessel.GetConnectedResourceTotals(warpPlasID, out warpPlasmaAmnt, out warpPlasmaMaxAmnt);
                vessel.GetConnectedResourceTotals(ecID, out ecAmnt, out ecMaxAmnt);

                if (antiMatAmnt > minAntiMatter && matterAmnt > minMatter) // Check if there is enough remaining resources to fuel a coil
                {
                    // Either product having room is enough, and both are then pushed, so a full
                    // plasma tank does not stop electric charge production.
                    if (warpPlasmaAmnt < warpPlasmaMaxAmnt || ecAmnt < ecMaxAmnt) // Prevent production beyond maximum capacity
                    {
                        part.RequestResource(antiMatID, minAntiMatter * 1.0 * TimeWarp.fixedDeltaTime);
                        part.RequestResource(matterID, minMatter * 1.0 * TimeWarp.fixedDeltaTime);
                        // Negative requests add resource: WarpPlasma is pushed without priority,
                        // ElectricCharge with it.
                        vessel.RequestResource(part, warpPlasID, -warpPlasmaProdRate * TimeWarp.fixedDeltaTime, false);

                        vessel.RequestResource(part, ecID, -ecProdRate * TimeWarp.fixedDeltaTime, true);
                    }
                }
            }
           
        }
    }
}
