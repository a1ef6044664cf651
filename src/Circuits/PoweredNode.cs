/*
 * Models a node in a tree of powered elements: each node stores resistance and reactance and keeps
 * their reciprocals, conductance and susceptance, in step through the setters. ConnectOutput links
 * up to two children into Outputs and points each child's Parent back at this node. Update walks
 * the tree depth-first from a node through its filled output slots. Subclasses can override
 * IsEnabled, GetAttenuation, TryConnect, Reset and Update; the base versions return fixed values,
 * clear Voltage and Current, or only record the coupling.
 */
using System.Linq;

namespace Circuits
{
    public class PoweredNode
    {
        private const uint MaxOutputs = 2u;

        protected float ResistanceValue = 1f;

        protected float reactance = 1f;

        private float conductance;

        private float susceptance;

        private HasOffers.Vehicle coupling;

        public PoweredNode[] Outputs = new PoweredNode[2u];

        public PoweredNode Parent;

        public float Efficiency = 0.5f;

        public float Voltage;

        public float Current;

        /// <summary>
        /// Going through the setters makes conductance and susceptance start at 1, matching the
        /// default resistance and reactance.
        /// </summary>
        public PoweredNode()
        {
            this.Resistance(1f);
            this.Reactance(1f);
        }

        public float Conductance()
        {
            return this.conductance;
        }

        private void SetConductance(float k)
        {
            this.conductance = k;
        }

        public float Susceptance()
        {
            return this.susceptance;
        }

        private void SetSusceptance(float k)
        {
            this.susceptance = k;
        }

        public float Resistance()
        {
            return this.ResistanceValue;
        }

        /// <summary>
        /// Zero is replaced by 1 so the reciprocal never divides by zero: k = 4 stores 4 and
        /// conductance 0.25, while k = 0 stores 1 and conductance 1.
        /// </summary>
        public void Resistance(float k)
        {
            if (k == 0f)
            {
                this.ResistanceValue = 1f;
                this.SetConductance(1f);
                return;
            }
            this.ResistanceValue = k;
            this.SetConductance(1f / k);
        }

        public float Reactance()
        {
            return this.reactance;
        }

        /// <summary>
        /// Susceptance is kept as the reciprocal of reactance, so k = 2 gives 0.5.
        /// </summary>
        public void Reactance(float k)
        {
            this.reactance = k;
            this.SetSusceptance(1f / this.reactance);
        }

        public HasOffers.Vehicle Coupling()
        {
            return this.coupling;
        }

        private void SetCoupling(HasOffers.Vehicle k)
        {
            this.coupling = k;
        }

        public virtual bool IsEnabled()
        {
            return true;
        }

        public virtual float GetAttenuation(float k)
        {
            return 0f;
        }

        public virtual bool TryConnect(HasOffers.Vehicle k)
        {
            this.SetCoupling(k);
            return true;
        }

        public virtual void Reset()
        {
            this.Voltage = 0f;
            this.Current = 0f;
        }

        /// <summary>
        /// Indices 2 and above reach the failure call and leave Outputs unchanged; passing null
        /// empties the slot without touching any Parent.
        /// </summary>
        public void ConnectOutput(int k, PoweredNode l)
        {
            if (k >= 2L)
            {
                App.Globals.Global.Fail("Invalid index for output in PoweredConnection");
                return;
            }
            this.Outputs[k] = l;
            if (l != null)
            {
                l.Parent = this;
            }
        }

        /// <summary>
        /// The recursion reaches the whole subtree, and the base node does no work of its own
        /// beyond passing timeStep down.
        /// </summary>
        public virtual void Update(float timeStep)
        {
            // Empty output slots are skipped so only connected children are updated.
            foreach (PoweredNode current in this.Outputs.Where(PoweredNode.IsNotNull))
            {
                current.Update(timeStep);
            }
        }

        private static bool IsNotNull(PoweredNode k)
        {
            return k != null;
        }
    }
}
