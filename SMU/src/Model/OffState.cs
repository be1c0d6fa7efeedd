/*
 * Describes, as fixed display objects, the choices for an output's off state and for whether
 * measurements stay on. Each class gives a short Name, a longer Info text with CRLF line breaks,
 * and FullInfo as "Name: Info". ToString returns Name, so lists show the short label. None of
 * these classes hold state.
 */
namespace SMU.Model {
    public class OpenOffState : IOffState {
        public string Info {
            get => $"All terminals are open circuit\r\nNo terminals are monitored";
        }
        public string Name {
            get => $"Open";
        }

        public string FullInfo {
            get => $"{this.Name}: {this.Info}";
        }

        public override string ToString() {
            return this.Name;
        }
    }

    /// <summary>
    /// Unlike Open, this state keeps the terminal voltages monitored.
    /// </summary>
    public class HiZOffState : IOffState {
        public string Info {
            get => $"All terminals are high impedance\r\nTerminal voltages are monitored";
        }
        public string Name {
            get => $"Hi Z";
        }

        public string FullInfo {
            get => $"{this.Name}: {this.Info}";
        }

        public override string ToString() {
            return this.Name;
        }
    }

    public class ZeroV100uAOffState : IOffState {
        public string Info {
            get => $"Source is set to 0V\r\nCurrent is limited to 100\u00ADµA max";
        }
        public string Name {
            get => $"0V/100µA";
        }

        public string FullInfo {
            get => $"{this.Name}: {this.Info}";
        }

        public override string ToString() {
            return this.Name;
        }
    }

    /// <summary>
    /// Like 0V/100µA, except that the current limit is the user's setting instead of 100µA.
    /// </summary>
    public class ZeroOffState : IOffState {
        public string Info {
            get => $"Source is set to 0V\r\nCurrent is limited to user setting";
        }
        public string Name {
            get => $"Zero";
        }

        public string FullInfo {
            get => $"{this.Name}: {this.Info}";
        }

        public override string ToString() {
            return this.Name;
        }
    }

    /// <summary>
    /// This class and the next answer a separate question through IOffStateMeas: whether
    /// measurements run.
    /// </summary>
    public class OffStateMeasOff : IOffStateMeas {
        public string Info {
            get => $"All measurements will be disabled.";
        }
        public string Name {
            get => $"OFF";
        }

        public string FullInfo {
            get => $"{this.Name}: {this.Info}";
        }

        public override string ToString() {
            return this.Name;
        }
    }

    public class OffStateMeasOn : IOffStateMeas {
        public string Info {
            get => $"All measurements will be enabled.";
        }
        public string Name {
            get => $"ON";
        }

        public string FullInfo {
            get => $"{this.Name}: {this.Info}";
        }

        public override string ToString() {
            return this.Name;
        }
    }

}
