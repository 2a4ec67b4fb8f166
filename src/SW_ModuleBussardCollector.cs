/*
 * Simulates a ram-scoop collector that adds deuterium and antimatter to the vessel on each physics
 * step while in flight. OnStart fixes the scoop area from its radius, and FixedUpdate decides
 * whether to collect, using DriveActive to check other parts' warp generators. A random density
 * scales the yield. When the accumulated time passes the current interval, the density and the
 * interval length are both rerolled.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TrekDrive
{
    public class SW_ModuleBussardCollector : PartModule
    {
        [KSPField]
        public float collectionRadius = 10f;

        [KSPField]
        public float collectorEfficiency = 0.75f;

        [KSPField(groupName = "BussardPAW", groupDisplayName = "Bussard Collector", guiName = "Collector Status", isPersistant = true, guiActive = true), UI_Toggle(disabledText = "Inactive", enabledText = "Collecting")]
        public bool collecting = false;

        private float crossSecArea;

        private float elapsedTime = 0f;

        private float interval = 60f;

        private float deutDensity;

        /// <summary>
        /// Looked up when the module is constructed, so both resource definitions must already
        /// exist in the library.
        /// </summary>
        public int deutID = PartResourceLibrary.Instance.GetDefinition("LqdDeuterium").id;

        public int antiMatID = PartResourceLibrary.Instance.GetDefinition("Antimatter").id;

        private Vessel ship;

        [KSPAction(guiName = "Toggle Bussard Collector", isPersistent = true)]
        public void ToggleCollectionAction(KSPActionParam param)
        {
            if (!this.collecting)
            {
                this.collecting = true;
            }
            else
            {
                this.collecting = false;
            }
        }

        public override void OnStart(PartModule.StartState state)
        {
            base.OnStart(state);
            // Computed only once at start, so later radius changes have no effect; the default
            // radius of 10 gives an area of about 314.16.
            this.crossSecArea = Mathf.PI * this.collectionRadius * this.collectionRadius;
            this.deutDensity = UnityEngine.Random.Range(0f, 1f);
        }

        private bool DriveActive()
        {
            if (HighLogic.LoadedSceneIsEditor)
            {
                return false;
            }
            else
            {
                bool driveActive = false;
                for (int i = 0; i < base.vessel.parts.Count; i++)
                {
                    PartModuleList modules = base.vessel.parts[i].Modules;
                    for (int j = 0; j < modules.Count; j++)
                    {
                        // Skips this part itself; the first other part whose first warp generator
                        // reports an active drive makes the method return true.
                        if (modules[j] is SW_ModuleWarpGenerator && base.vessel.parts[i] != base.part)
                        {
                            driveActive = base.vessel.parts[i].FindModulesImplementing<SW_ModuleWarpGenerator>().First<SW_ModuleWarpGenerator>().driveActive;
                        }
                        if (driveActive)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public void FixedUpdate()
        {
            if (HighLogic.LoadedSceneIsFlight)
            {
                this.ship = base.vessel;
                // Collects when flying with collection on and no active drive, or whenever a drive
                // is active at zero throttle, whatever the toggle says.
                if ((this.ship.situation != Vessel.Situations.PRELAUNCH
            && this.ship.situation != Vessel.Situations.LANDED && this.collecting 
                && !this.DriveActive()) || (this.DriveActive() 
                    && this.ship.ctrlState.mainThrottle == 0f))
                {
                    if (this.elapsedTime <= this.interval)
                    {
                        // A negative request adds resource, in amounts per call rather than per
                        // second: density 0.5, area 314.16 and efficiency 0.75 give about 0.0131
                        // deuterium and 0.00118 antimatter.
                        base.vessel.RequestResource(base.part, this.deutID, -deutDensity * crossSecArea
                            * collectorEfficiency / 9020f, true);
                        base.vessel.RequestResource(base.part, this.antiMatID, -deutDensity * crossSecArea
                            * collectorEfficiency * 0.00001f, true);
                        this.elapsedTime += TimeWarp.fixedDeltaTime;
                    }
                    if (this.elapsedTime > this.interval)
                    {
                        this.elapsedTime = 0f;
                        // Each closed window starts a new one of up to 180 seconds, with a freshly
                        // rolled density.
                        this.interval = UnityEngine.Random.Range(0f, 180f);
                        this.deutDensity = UnityEngine.Random.Range(0f, 1f);
                    }
                }
            }
        }
    }
}
