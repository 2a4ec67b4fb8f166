/*
 * Builds and spends a per-part warp charge each physics frame. The charge and discharge events and
 * actions only set flags, which FixedUpdate acts on. A charge request is dropped when no part on
 * the vessel has a SW_ModuleWarpCore; otherwise the coil draws WarpPlasma to raise percentCharged.
 * Discharging lowers percentCharged. Either way the first renderer's emissive colour is set to the
 * charge fraction. FixedUpdate then looks for the first SW_ModuleWarpGenerator on the vessel whose
 * driveActive is set. With throttle up, that generator's maxWarp drives plasma use, heats the part
 * and can drain charge, and SW_ModuleWarpGenerator reads coilCharged back to decide whether warp
 * may go on.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TrekDrive
{
    /// <summary>
    /// Coil part module that turns warp plasma into a stored charge. The charge is kept as
    /// percentCharged, 0 to 100, and shown as the part's glow. While an active generator on its
    /// vessel has throttle up, the coil also heats the part.
    /// </summary>
    public class SW_ModuleWarpCoil : PartModule
    {
        const string GroupName = "CoilPAW";
        const string GroupDisplayName = "Warp Coil Operation";

       // Warp Plasma Information
       private double warpPlasmaAmnt;
        private double warpPlasmaMaxAmnt;
        /// <summary>
        /// Plasma counted toward a full charge. It is rebuilt from percentCharged at the start of
        /// every charging frame, so percentCharged is the value that persists between frames and
        /// saves.
        /// </summary>
        private double warpPlasma = 0f;
        /// <summary>
        /// Resource ids are looked up once, when the module is constructed, and passed to every
        /// GetConnectedResourceTotals and RequestResource call below.
        /// </summary>
        private int warpPlasmaID = PartResourceLibrary.Instance.GetDefinition("WarpPlasma").id;

        // KSP Fields
        [KSPField]
        public float minWarpPlasma = 100f;
        [KSPField]
        public float warpPlasmaConsumed = 5f;
        [KSPField]
        public float warpPlasmaNeeded = 250f; // Amount of warp plasma to be consumed to fully charge the coil
        [KSPField]
        public double cutoffThreshold = 2.0f;
        [KSPField]
        public float coilEfficiency = 0.5f;
        [KSPField]
        public double maxWarp = 1.0f;

        // Public Action Statuses
        protected bool chargeWarpCoils = false;
        int deutID = PartResourceLibrary.Instance.GetDefinition("LqdDeuterium").id;
        [KSPField(isPersistant = true)]
        public bool coilCharged = false;
        protected bool dischargeCoils = false;
        [KSPField(groupName = GroupName, groupDisplayName = GroupDisplayName, guiName = "Charge Status", isPersistant = true, guiActiveEditor = false, guiActive = true)]
        public string chargeStatus = "Not Charging";
        [KSPField(groupName = GroupName, guiName = "Charge Percentage", isPersistant = true, guiActiveEditor = false, guiActive = true)]
        public float percentCharged = 0f;
        
       [KSPEvent(groupName = GroupName, guiActive = true, active = true, guiActiveEditor = false, guiName = "Charge Warp Coils", guiActiveUnfocused = false)]
        public void ChargeCoil()
        {
            // Only records the request; the next FixedUpdate checks for a warp core and may cancel
            // it.
            chargeWarpCoils = true;
        }
        [KSPAction(guiName = "Charge Warp Coils", isPersistent = true)]
        public void ChargeCoilAction(KSPActionParam param)
        {
            ChargeCoil();
        }

       [KSPEvent(groupName = GroupName, guiActive = true, active = true, guiActiveEditor = false, guiName = "Discharge Warp Coils", guiActiveUnfocused = false)]
        public void DischargeCoil()
        {
            // Stays set until percentCharged reaches zero or below in FixedUpdate.
            dischargeCoils = true;
        }
        [KSPAction(guiName = "Discharge Warp Coils", isPersistent = true)]
        public void DischargeCoilAction(KSPActionParam param)
        {
            DischargeCoil();
        }

        /// <summary>
        /// Returning true gives the part a staging slot, which OnStart shows with the liquid-engine
        /// icon.
        /// </summary>
        public override bool IsStageable()
        {
            return true;
        }

        public override void OnStart(StartState state)
        {
            base.OnStart(state);
            part.stagingIcon = "LIQUID_ENGINE";
            part.stackIconGrouping = StackIconGrouping.SAME_TYPE;
         
        }
        public override void OnLoad(ConfigNode node)
        {
            // Restores the glow and coilCharged after loading in flight, only when the status was
            // saved as "Charged" above zero. A saved 80 gives a grey emission of 0.8.
            if (HighLogic.LoadedSceneIsFlight)
            {
            if( percentCharged > 0 && chargeStatus == "Charged")
            {
                Color emissionColor = new Color(percentCharged / 100f, percentCharged / 100f, percentCharged / 100f);
                part.GetPartRenderers().FirstOrDefault<Renderer>().material.SetColor("_EmissiveColor", emissionColor);
                coilCharged = true;
                        
            }
            }
        }

        private float glowLevel;

        // Variables for throttle updating
        private float throttle;
        /// <summary>
        /// Refreshed every flight frame; the core and generator scans below walk its parts.
        /// </summary>
        private Vessel ship;

        public void FixedUpdate()
        {
            if (HighLogic.LoadedSceneIsFlight)
            {
                // Read from this module's own vessel.
                throttle = vessel.ctrlState.mainThrottle;  // Gets the throttle
                ship = vessel;
            }

            // Charging needs a warp core module somewhere on the vessel. Without one, the
            // request is cancelled and a message is shown.
            if (chargeWarpCoils && HighLogic.LoadedSceneIsFlight)
            {
                bool warpCorePartConnect = false;

                // Only whether any part carries a SW_ModuleWarpCore matters; the message is posted
                // on every frame a request finds none.
                for (int index = 0; index < ship.parts.Count; ++index)
                {

                    PartModuleList loopPML = ship.parts[index].Modules;

                    for (int j = 0; j < loopPML.Count; ++j)
                    {
                        if (loopPML[j] is SW_ModuleWarpCore)
                        {
                            warpCorePartConnect = true;
                        }
                    }
                }

                if (warpCorePartConnect)
                {
                    chargeWarpCoils = true;
                }
                else
                {
                    chargeWarpCoils = false;
                    ScreenMessages.PostScreenMessage("NO WARP CORE INSTALLED - CANNOT CHARGE COILS!");
                }
            }

            // Both halves reduce to a standing request with charge below 100 in flight, whatever
            // coilCharged is, so a coil that drained partway can top up again. Any other case
            // drops the request.
            if ( (chargeWarpCoils && !coilCharged && (percentCharged < 100f) && HighLogic.LoadedSceneIsFlight) || (chargeWarpCoils && coilCharged && (percentCharged < 100f) && HighLogic.LoadedSceneIsFlight))
            {
                if (chargeWarpCoils)
                {
                    chargeStatus = "Charging...";
                }

                vessel.GetConnectedResourceTotals(warpPlasmaID, out warpPlasmaAmnt, out warpPlasmaMaxAmnt);                
                // Charging goes on from the saved percentage, which discharge and warp lower.
                warpPlasma = percentCharged * (double)warpPlasmaNeeded / 100.0;

                // Any positive vessel total allows a full step, even when it is smaller than the
                // step's draw.
                if (warpPlasmaAmnt > 0)
                {

                    // At 5 per second and a 0.02 second step this is 0.1 plasma, or 0.04 percent
                    // when 250 is needed.
                    float resourceAmountConsumed = warpPlasmaConsumed * TimeWarp.fixedDeltaTime;
                    vessel.RequestResource(part, warpPlasmaID, resourceAmountConsumed, true);
                    part.RequestResource(warpPlasmaID, -resourceAmountConsumed, ResourceFlowMode.ALL_VESSEL, true);

                    // The charge is credited with the requested amount, not with the amount the
                    // requests return.
                    warpPlasma += resourceAmountConsumed;
                    percentCharged = (float)warpPlasma / warpPlasmaNeeded * 100f;
                    glowLevel = percentCharged / 100f;

                    // The emission is a grey whose brightness equals the charge fraction, from
                    // black at 0 to white at 100.
                    Color emissionColor = new Color(glowLevel, glowLevel, glowLevel);
                    part.GetPartRenderers().FirstOrDefault<Renderer>().material.SetColor("_EmissiveColor", emissionColor);
                }
               else
               {
                    ScreenMessages.PostScreenMessage("NOT ENOUGH WARP PLASMA TO CHARGE COILS!");
                    chargeWarpCoils = false;
               }

                // The last step can overshoot: 249.95 plus 0.1 gives 250.05, so percentCharged
                // reads slightly above 100.
                if (warpPlasma >= warpPlasmaNeeded)
                {
                    coilCharged = true;
                    chargeWarpCoils = false;
                    chargeStatus = "Charged";

                    Debug.Log("[TrekDrive] Coil Charged.");
                }
            }
            else
            {
                chargeWarpCoils = false;
            }

            if (HighLogic.LoadedSceneIsFlight && percentCharged > 0f && dischargeCoils)
            {
                chargeStatus = "Discharging...";

                // Converts the plasma rate into percent per step. With defaults this is 100 × 5 ×
                // 0.02 / 250 = 0.04 percent, or 2 percent per second.
                float dischargeAmount = 100f * warpPlasmaConsumed * TimeWarp.fixedDeltaTime / warpPlasmaNeeded;
                percentCharged = percentCharged - dischargeAmount;
                glowLevel = percentCharged / 100f;

                Color dischargeColor = new Color(glowLevel, glowLevel, glowLevel);
                part.GetPartRenderers().FirstOrDefault<Renderer>().material.SetColor("_EmissiveColor", dischargeColor);
               

                // percentCharged is not clamped, so it can be left slightly below zero.
                if (percentCharged <= 0f)
                {
                    warpPlasma = 0f;
                    dischargeCoils = false;
                    coilCharged = false;
                    chargeStatus = "Not Charged";

                    Debug.Log("[TrekDrive] Coil Discharged.");
                }
            }

            double coilOutput = 0f;
            // genOutput stays 1 and coilOutput 0 when no active generator is found, but heating
            // below runs only with one.
            double genOutput = 1f;
            bool genActive = false;

            if (HighLogic.LoadedSceneIsFlight)
            {
                // Detection loop for engine
                for (int index = 0; index < ship.parts.Count; ++index)
                {
                    PartModuleList pml = ship.parts[index].Modules;
                    for (int i = 0; i < pml.Count; ++i)
                    {
                        if (pml[i] is SW_ModuleWarpGenerator)
                        {
                            genActive = ship.parts[index].FindModulesImplementing<SW_ModuleWarpGenerator>().First().driveActive;
                            coilOutput = ship.parts[index].FindModulesImplementing<SW_ModuleWarpGenerator>().First().maxWarp;
                        }

                        // Engine found, break out of loop to save time
                        if (genActive == true)
                        {
                            genOutput = coilOutput / maxWarp;
                            break;
                        }
                    }

                    if (genActive == true)
                    {
                        break;
                    }
                }
            }

            double percentage = 0f;
            double amount = 0f;

            if (HighLogic.LoadedSceneIsFlight && throttle > 0f)
            {
                if (genActive == true)
                {
                    vessel.GetConnectedResourceTotals(warpPlasmaID, out warpPlasmaAmnt, out warpPlasmaMaxAmnt);

                    // Consume Warp Plasma
                    vessel.RequestResource(part, warpPlasmaID, warpPlasmaConsumed * (double)throttle * TimeWarp.fixedDeltaTime, true);

                    // Generate Heat
                    coilEfficiency = Math.Abs(coilEfficiency);
                    if (coilEfficiency > 1f)
                    {
                        coilEfficiency = UnityEngine.Random.Range(0.0f, 1.0f);
                    }

                    // Heat added per physics step, not scaled by time: genOutput × 2 × exp(3 ×
                    // coilOutput × (throttle − 1)) × (1 − coilEfficiency). With coilOutput 1,
                    // genOutput 1 and efficiency 0.5, full throttle adds 1 degree. Half throttle
                    // adds about 0.22 degrees.
                    part.temperature = part.temperature + (genOutput * 2 * (Math.Exp(3 * ( coilOutput * throttle - coilOutput) )) * (1.0 - coilEfficiency));

                    part.GetConnectedResourceTotals(warpPlasmaID, ResourceFlowMode.NULL, out amount, out percentage, false);
                    // The drain takes the plasma rate straight off the percentage: 5 × 1 × 0.02
                    // removes 0.1 percent per step at full throttle.
                    if (amount < warpPlasmaConsumed * (double)throttle * TimeWarp.fixedDeltaTime) // Consume capacitor if warp plasma falls
                    {
                        percentCharged = percentCharged - warpPlasmaConsumed * throttle * TimeWarp.fixedDeltaTime;
                    }

                    // Checked on every warp frame, so the message repeats while the charge stays
                    // low. Clearing coilCharged makes the generator's next CheckCharge fail.
                    if (percentCharged < cutoffThreshold)
                    {
                        ScreenMessages.PostScreenMessage("NOT ENOUGH WARP PLASMA!");
                        coilCharged = false;
                        chargeStatus = "Not Charged";
                        warpPlasma = 0f;
                    }
                }
            }   
        }
    }
}
