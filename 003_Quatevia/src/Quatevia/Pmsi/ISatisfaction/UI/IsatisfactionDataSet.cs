/*
 * A public class and two private nested classes whose only members are constructors. Each
 * constructor only calls StartupHelper.Initialize, so creating any of them just runs that startup
 * routine.
 */
using System.Runtime.CompilerServices;

namespace Quatevia.Pmsi.ISatisfaction.UI {
    public class IsatisfactionDataSet {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IsatisfactionDataSet() {
	        Utilities.Startup.StartupHelper.Initialize();
        }

        private class TableAdapterCache {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public TableAdapterCache() {
		        Utilities.Startup.StartupHelper.Initialize();
            }
        }

        private class RowFactory {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public RowFactory() {
		        Utilities.Startup.StartupHelper.Initialize();
            }
        }
    }
}
