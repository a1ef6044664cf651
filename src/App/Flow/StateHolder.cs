/*
 * Holds one public reference to a flow state, named CurrentState.
 */
using LightmapTransfer;

namespace App.Flow
{
	public class StateHolder
	{
        public ServiceLocator CurrentState;
	}
}
