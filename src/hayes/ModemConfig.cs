namespace TcpSerSharp.hayes
{
    /// <summary>
    /// The modem's S-registers and its echo (E), quiet (Q) and verbose (V) flags.
    /// </summary>
    public class ModemConfig
    {
        private int[] _registers = new int[256];
        private bool _echo;
        private bool _quiet;
        private bool _verbose;

        public ModemConfig()
        {
            Reset();
        }

        /// <summary>
        /// S0 rings before auto-answer (0 never), S1 ring count, S2 escape character, S3 line end,
        /// S4 line feed, S5 backspace, S12 escape guard time in fiftieths of a second; E1 Q0 V1.
        /// </summary>
        public virtual void Reset()
        {
            _registers = new int[256];
            _registers[2] = 43;
            _registers[3] = 13;
            _registers[4] = 10;
            _registers[5] = 8;
            _registers[12] = 50;
            _echo = true;
            _quiet = false;
            _verbose = true;
        }

        public virtual int GetRegister(int register)
        {
            return _registers[register];
        }

        /// <summary>
        /// Returns false when the register or the value is out of range.
        /// </summary>
        public virtual bool SetRegister(int register, int value)
        {
            if (register < 0 || register >= _registers.Length || value < 0 || value > 255)
            {
                return false;
            }

            _registers[register] = value;
            return true;
        }

        public virtual bool Echo
        {
            get
            {
                return _echo;
            }
            set
            {
                _echo = value;
            }
        }

        public virtual bool Quiet
        {
            get
            {
                return _quiet;
            }
            set
            {
                _quiet = value;
            }
        }

        public virtual bool Verbose
        {
            get
            {
                return _verbose;
            }
            set
            {
                _verbose = value;
            }
        }
    }
}
