/*
 * Runs the warp drive as an engine module. It counts coil parts on its vessel and judges readiness
 * from their coilCharged flags and whether another generator is active. While engaged, it moves
 * the vessel each physics frame by passing a position ahead along the part's up axis to
 * FloatingOrigin.SetOutOfFrameOffset. SetupDrive fills numNacelles and enoughWarpCoils, which
 * CheckCharge needs before it can report Ready; OnLoad, OnUnpack, OnActive and the first flight
 * FixedUpdate call it. FixedUpdate enforces electric charge, rechecks coils while warping and
 * shuts the drive down when a check fails. When throttle returns to zero, Disengage may rebuild
 * the orbit.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TrekDrive
{
    public class SW_ModuleWarpGenerator : ModuleEngines
    {
        const string GroupName = "GeneratorPAW";
        const string GroupDisplayName = "Warp Field Generator Operation";
        [KSPField]
        public float maxThrust = 0f;
        [KSPField(groupName = GroupName, guiName = "Engage Warp Drive", isPersistant = true, guiActive = true)]
        [UI_Toggle(disabledText = "Drive Inactive", enabledText = "Drive Engaged")]
        public bool driveActive = false;
        [KSPField(groupName = GroupName, guiName = "Orbital Mode", isPersistant = true, guiActive = true)]
        [UI_Toggle(disabledText = "Realistic", enabledText = "Easy")]
        public bool orbitMode = true;
        [KSPField(groupName = GroupName, groupDisplayName = GroupDisplayName, guiName = "Ready Status", isPersistant = true, guiActiveEditor = false, guiActive = true)]
        public string driveStatus = "Not Ready";
        [KSPField(groupName = GroupName, guiName = "Current Warp Factor", isPersistant = true, guiActiveEditor = false, guiActive = true)]
        public float currentWF = 0f;
        

        // Warp Parameters
        [KSPField]
        public double maxWarp = 1.0;
        [KSPField]
        public int minNacelles = 1;
        protected bool enoughWarpCoils = false;
        /// <summary>
        /// Counts other parts carrying a coil module, each part once.
        /// </summary>
        public int numNacelles = 0;
        [KSPField]
        public double electricityReq = 50.0;


        // Vessel and Physics parameters
        public double orbitalSpeed = 0.0f;
        /// <summary>
        /// A factor from 0 to 1 set by GravityBrake; 0 adds no warp speed.
        /// </summary>
        public double GravityBrakes = 0.0f;

        // Variables for throttle updating
        private float throttle;
        private Vessel ship;

        // Electric Charge Resource Info
        private double ecAmnt;
        private double ecMaxAmnt;
        public int ecID = PartResourceLibrary.Instance.GetDefinition("ElectricCharge").id;

        bool allCoilsCharged = false;
        /// <summary>
        /// CheckCharge only increments this count, so every caller zeroes it first.
        /// </summary>
        int  numCoilsCharged = 0;
        bool initializeDrive = true;
        /// <summary>
        /// Nonzero while a warp is under way, so the return to zero throttle can be caught once.
        /// </summary>
        public float previousThrotState = 0f;

        // Check for charging status.
        [KSPEvent(groupName = GroupName, guiActive = true, active = true, guiActiveEditor = false, guiName = "Check Ready Status", guiActiveUnfocused = false)]
        public void CheckStatus()
        {
            driveStatus = "Checking...";
            numCoilsCharged = 0;
            CheckCharge();
            Debug.Log("[TrekDrive] Check Status executed.");
        }
        [KSPAction(guiName = "Check Ready Status", isPersistent = true)]
        public void CheckStatusAction(KSPActionParam param)
        {
            CheckStatus();
        }

        //Toggle Engine to Activate Warp Drive
        [KSPAction(guiName = "Toggle Warp Drive", isPersistent = true)]
        public void DriveActiveToggle(KSPActionParam param)
        {
            // Activate and Shutdown come from ModuleEngines, and FixedUpdate calls them again
            // every frame from driveActive.
            if (driveActive == false)
            {
                driveActive = true;
                Activate();
            }
            else
            {
                driveActive = false;
                Shutdown();
            }
        }

        // Toggle Realistic and Simple orbit changing modes
        [KSPAction(guiName = "Toggle Orbit Mode", isPersistent = true)]
        public void ToggleOrbitMode(KSPActionParam param)
        {
            if (orbitMode == false)
            {
                orbitMode = true;
            }
            else
            {
                orbitMode = false;
            }
        }

        public int EnforceNacelleReq()
        {
            // Clamps the config value so at least one coil part is always required.
            if (minNacelles < 1)
            {
                minNacelles = 1;
                Debug.Log("[TrekDrive] Number of Nacelles required to operate: " + minNacelles); // Log Data

                return minNacelles;
            }
            else
            {
                Debug.Log("[TrekDrive] Number of Nacelles required to operate: " + minNacelles); // Log Data
                return minNacelles;
            }
        }

        public override void OnStart(StartState state)
        {
            base.OnStart(state);
            // Hides the engine's own start and stop events, leaving driveActive as the control.
            Events["Activate"].guiActive = false;
            Events["Shutdown"].guiActive = false;
        }

        public override void OnActive()
        {
            if (HighLogic.LoadedSceneIsFlight)
            {
                EnforceNacelleReq();
                SetupDrive();

            }
        }

        public override void OnLoad(ConfigNode node)
        {
            if (HighLogic.LoadedSceneIsFlight)
            {
                EnforceNacelleReq();
                SetupDrive();
                if (driveStatus == "Ready")
                {
                    Debug.Log("[TrekDrive] Onload variable setup.");
                    allCoilsCharged = true;
                    // The drive always loads disengaged, even when it was ready.
                    driveActive = false;
                }
            }
        }

        protected void OnUnpack()
        {
            if (HighLogic.LoadedSceneIsFlight)
            {
                EnforceNacelleReq();
                SetupDrive();
                if (driveStatus == "Ready")
                {
                    Debug.Log("[TrekDrive] OnUnpack variable setup.");
                    allCoilsCharged = true;
                    driveActive = false;
                }
            }
        }

        private void SetupDrive() // Called - OnLoad, OnUnpack, OnActive and on the first FixedUpdate.  Does not require significant processor power.
        {
            // Recounts from zero on each call.
            numNacelles = 0;
            enoughWarpCoils = false;

            Debug.Log("[TrekDrive] Drive Setup Started.");

            // The break below stops after the first coil module, so a part with several counts
            // once. The generator's own part is never counted.
            for (int index = 0; index < vessel.parts.Count; ++index)
            {
                
                PartModuleList loopPML = vessel.parts[index].Modules;

                for (int j = 0; j < loopPML.Count; ++j)
                {
                    if ((loopPML[j] is SW_ModuleWarpCoil) && vessel.parts[index] != part)
                    {
                        numNacelles++;
                        break;
                    }
                }
            }

            // For example, minNacelles 2 with three coil parts passes.
            if (numNacelles >= minNacelles)
            {
                enoughWarpCoils = true;
                Debug.Log("[TrekDrive] Enough warp coils have been detected");
            }
        }

        /// <summary>
        /// Scans the active vessel, not necessarily this module's vessel. Returns true as soon as
        /// another part's first generator module has driveActive set.
        /// </summary>
        private bool OtherActive()  // Detection Loop for other warp drives
        {
            if (HighLogic.LoadedSceneIsEditor)
            {
                return false;
            }
            else
            {
                bool otherDriveActive = false;

                for (int index = 0; index < FlightGlobals.ActiveVessel.parts.Count; ++index)
                {
                    
                    PartModuleList loopPML = FlightGlobals.ActiveVessel.parts[index].Modules;

                    for (int j = 0; j < loopPML.Count; ++j)
                    {
                        if ((loopPML[j] is SW_ModuleWarpGenerator) && FlightGlobals.ActiveVessel.parts[index] != part)
                        {
                            otherDriveActive = FlightGlobals.ActiveVessel.parts[index].FindModulesImplementing<SW_ModuleWarpGenerator>().First().driveActive;
                        }

                        // Found other active drive, break out of loop to save time
                        if (otherDriveActive == true)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        private void CheckCharge()
        {
            for (int index = 0; index < FlightGlobals.ActiveVessel.parts.Count; ++index)
            {
                PartModuleList loopPML = FlightGlobals.ActiveVessel.parts[index].Modules;

                for (int j = 0; j < loopPML.Count; ++j)
                {
                    // Counts each coil part other than this one once, as SetupDrive does.
                    if ((loopPML[j] is SW_ModuleWarpCoil) && FlightGlobals.ActiveVessel.parts[index] != part)
                    {
                        // Only the part's first coil module decides whether it counts as charged.
                        if (FlightGlobals.ActiveVessel.parts[index].FindModulesImplementing<SW_ModuleWarpCoil>().First().coilCharged) // Find # of charged coils
                        {
                            numCoilsCharged++;
                            Debug.Log("[TrekDrive] Number of Charged Coils: " + numCoilsCharged);
                        }
                        break;
                    }
                }
            }

            // Needs enough coil parts, and the charged count to equal numNacelles exactly, not just
            // reach it.
            if (enoughWarpCoils && (numCoilsCharged == numNacelles) && !OtherActive()) // Check if each detected nacelle has a charged coil, that there aren't other active drives
            {
                // For example, three coil parts with two charged give 2 against 3, so the status
                // stays Not Ready.
                allCoilsCharged = true;
                driveStatus = "Ready";
            }
            else
            {
                allCoilsCharged = false;
                driveStatus = "Not Ready";
            }
        }

        public void FixedUpdate()
        {
            if (HighLogic.LoadedSceneIsFlight && initializeDrive == true)
            {
                EnforceNacelleReq();
                SetupDrive();
                initializeDrive = false;
            }

            if (HighLogic.LoadedSceneIsFlight)
            {
                // Throttle and ship come from the active vessel, while ecAmnt below is read from
                // this module's vessel.
                throttle = FlightGlobals.ActiveVessel.ctrlState.mainThrottle;  // Gets the throttle
                ship = FlightGlobals.ActiveVessel;

                vessel.GetConnectedResourceTotals(ecID, out ecAmnt, out ecMaxAmnt);

                if (driveActive) Activate(); else Shutdown();
                // Re-applying Activate or Shutdown every frame keeps the engine state matched to
                // driveActive.
                UpdateThrottle(); //so the UI won't toggle it back and forth
            }

            // Check if other drive is in use or coils are not charged
            if (HighLogic.LoadedSceneIsFlight && driveActive == true && !allCoilsCharged || OtherActive() )
            {
                // Reached when the drive is on without all coils charged, or whenever OtherActive
                // finds another active generator. Because && binds tighter than ||, the second
                // case holds regardless of the other terms.
                driveActive = false;
                Shutdown();
            }

            if (HighLogic.LoadedSceneIsFlight && driveActive == true)
            {
                // For example, maxWarp 8 at half throttle shows 4.
                currentWF = (float)maxWarp * throttle;
            }


            if (HighLogic.LoadedSceneIsFlight && driveActive == true && previousThrotState == 0) // Detect single state change
            {
                // Runs on every frame the drive is on at zero throttle, so orbitalSpeed tracks the
                // current speed until warp begins. The start-up draw repeats on each of those
                // frames.
                orbitalSpeed = Vector3d.Magnitude(ship.orbit.GetRelativeVel()); // Get orbital speed of Vessel on change in throttle
                part.RequestResource(ecID, electricityReq * TimeWarp.fixedDeltaTime); // Initial Start-up pull of electrical charge
                
            }

            // ecAmnt was read before this frame's draws, so the check uses the stored charge at
            // the start of the step.
            if (HighLogic.LoadedSceneIsFlight && driveActive == true && ecAmnt < electricityReq) // Check for electric charge if charge falls while warping.
            {
                if (throttle > 0.0f)
                {
                    // Disengage is called only with throttle up; a drive that never started
                    // warping keeps its orbit.
                    Disengage();
                    previousThrotState = 0f;
                }

                driveActive = false;
                Shutdown();
                currentWF = 0f;
                ScreenMessages.PostScreenMessage("WARP DRIVE DEACTIVATED - NOT ENOUGH ELECTRIC CHARGE!");
            }

            if (HighLogic.LoadedSceneIsFlight && driveActive == true && throttle > 0.0f) // Main statement of loop
            {

                Engage(throttle);
                // For example, 50 × (1 + 0.5) × 0.02 takes 1.5 charge per step at half throttle.
                vessel.RequestResource(part, ecID, electricityReq * (1.0 + throttle) * TimeWarp.fixedDeltaTime, true);// Drain charge based on throttle                             
                    
                // Once allCoilsCharged is false this recheck stops; only CheckStatus can set it
                // again.
                if (allCoilsCharged == true)
                {
                    numCoilsCharged = 0;
                    CheckCharge();
                }
                 
                   //Check for charge state, stop warping if capacitor is used. - Function of Warp Coil
                    if (allCoilsCharged == false && throttle > 0.0f)
                    {
                        Disengage();
                        driveActive = false;
                        Shutdown();
                        currentWF = 0f;
                        ScreenMessages.PostScreenMessage("WARP COILS DISCHARGED - CANNOT GO TO WARP!");
                    }
                // Recording the throttle lets the return to zero be detected exactly once; a warp
                // that the coils ended has disengaged already.
                previousThrotState = driveActive ? throttle : 0f;

            } 
            
            // Fires once, on the first frame throttle is zero after a warp step, because
            // previousThrotState is then reset.
            if (throttle == 0 && previousThrotState > 0) // Detect single state change
            {           
                Disengage();
                previousThrotState = 0f;
                Debug.Log("[TrekDrive] Drive Disengaged.");
            }
         
        }
         
        
        public void Engage(float throttleSetting)
        {           
            int cLight = 299792458;
            double velocity = orbitalSpeed;
            double velocityIncrease = 0.0;
           

            GravityBrake();
            // Adds (maxWarp × throttle × GravityBrakes) raised to (0.25 × maxWarp × throttle +
            // 2.5), times cLight. At maxWarp 1, full throttle and no braking, the base is 1, so
            // exactly cLight is added. A base of 0.5 gives about 0.149 of it.
            velocity += Math.Pow(maxWarp * throttleSetting * GravityBrakes, 0.25 * maxWarp * throttleSetting + 2.5) * cLight;
            velocityIncrease = velocity * TimeWarp.fixedDeltaTime;

            // The step distance is cast to float before it scales the part's up vector.
            Vector3d translate = ship.transform.position + (base.transform.up * (float)velocityIncrease);
            FloatingOrigin.SetOutOfFrameOffset(translate);
            
        }

        public void Disengage()
        {
            if (orbitMode)
            {
                CelestialBody referenceBody = ship.orbit.referenceBody;
                ship.GoOnRails();
                Vector3d position = ship.orbit.pos.xzy;
                // Keeps the current position and sets the circular-orbit speed sqrt(gravParameter
                // / r), pointed opposite the vessel's forward vector. The orbit is updated while
                // on rails.
                Vector3d velocity = (Vector3d.Normalize((-1.0f) * ship.GetFwdVector())) * Math.Sqrt(ship.orbit.referenceBody.gravParameter / Vector3d.Magnitude(position));
                ship.orbit.UpdateFromStateVectors(position, velocity, referenceBody, HighLogic.CurrentGame.UniversalTime);
                ship.GoOffRails();
            }
        }

        public void GravityBrake()
        {
            double a = 0.95 * ship.mainBody.Radius;
            CelestialBody CelestialParentBody = ship.mainBody;

            // Main-body term (0.95 R / r)^0.9. At r = 2 × 0.95 R this is about 0.536, leaving a
            // factor of about 0.464.
            GravityBrakes = Math.Pow(a, 0.9) / Math.Pow(ship.orbit.radius, 0.9);

            // The predicate compares each body's reference body with itself, so the target is the
            // first entry of FlightGlobals.Bodies. The loop adds one term per ancestor, climbing
            // the reference-body chain, and stops before that entry.
            if (CelestialParentBody != FlightGlobals.Bodies.FirstOrDefault(x => x.referenceBody == x.referenceBody))
            {
                for (CelestialBody c = ship.mainBody.orbit.referenceBody; c != FlightGlobals.Bodies.FirstOrDefault(x => x.referenceBody == x.referenceBody); c = c.orbit.referenceBody)
                {
                    a = 0.95 * c.Radius;
                    // Each ancestor's term uses the orbit radius of the body below it in the
                    // chain.
                    GravityBrakes += Math.Pow(a, 0.9) / Math.Pow(CelestialParentBody.orbit.radius, 0.9);
                    CelestialParentBody = c;
                }
            }

            // Terms that add up past one brake the warp fully.
            GravityBrakes = Math.Max(0.0, 1 - GravityBrakes);
        }
    }
}
