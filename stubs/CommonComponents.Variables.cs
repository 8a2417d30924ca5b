// Stand-in for the host's variables library (CalroVex.CommonComponents.Variables, CalroVex.Variables):
// variable ids, the variable registry with names/units/display conversion, user preferences, and
// the Cp-standard variables used by the matrix calculators.
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.Analysis.ThermalTransforms;
using CalroVex.InstrumentSupport;

namespace CalroVex.CommonComponents.Variables
{
    /// <summary>Ids of the general variables (matrix columns).</summary>
    public static class VariableConstants
    {
        public static readonly Guid ExperimentTimeSeconds = new Guid("7a4b0000-0000-4000-8000-000000000001");
        public static readonly Guid Temperature = new Guid("7a4b0000-0000-4000-8000-000000000002");
        public static readonly Guid HeatFlow = new Guid("7a4b0000-0000-4000-8000-000000000003");
        public static readonly Guid TempRateCperMin = new Guid("7a4b0000-0000-4000-8000-000000000004");

        static VariableConstants()
        {
            var m = VariablesManager.Instance;
            m.Register(new Variable(ExperimentTimeSeconds, "Time", "s") { DisplayUnits = "min", DisplayScale = 1.0 / 60.0 });
            m.Register(new Variable(Temperature, "Temperature", "°C"));
            m.Register(new Variable(HeatFlow, "Heat Flow", "W") { IsHeatFlow = true, DisplayUnits = "mW", DisplayScale = 1000.0 });
            m.Register(new Variable(TempRateCperMin, "Temperature Rate", "°C/min"));
        }
    }

    /// <summary>User preferences (string settings, e.g. "name:{guid}" for a custom variable name).</summary>
    public interface IVariablePreferences
    {
        string this[string key] { get; set; }
    }

    public class VariablePreferences : IVariablePreferences
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string this[string key]
        {
            get { return _values.TryGetValue(key, out var v) ? v : null; }
            set { _values[key] = value; }
        }

        public IEnumerable<string> Keys => _values.Keys;
    }

    /// <summary>Description of one variable: name, internal units and display conversion.</summary>
    public class Variable
    {
        public Variable(Guid id, string name, string units)
        {
            Id = id;
            Name = name;
            Units = units;
            DisplayUnits = units;
        }

        public Guid Id { get; }
        public string Name { get; set; }
        public string Units { get; set; }
        public string DisplayUnits { get; set; }
        public double DisplayScale { get; set; } = 1.0;
        public double DisplayOffset { get; set; }

        /// <summary>Heat-flow-like variables change sign when the exotherm direction is toggled.</summary>
        public bool IsHeatFlow { get; set; }

        public string GetCurrentName(IVariablePreferences preferences)
        {
            var custom = preferences?["name:" + Id];
            return string.IsNullOrEmpty(custom) ? Name : custom;
        }

        /// <summary>Converts an internal value to display units (preferences may hold "scale:{guid}").</summary>
        public double ConvertToDisplay(double value, IVariablePreferences preferences, object unit)
        {
            var scale = DisplayScale;
            var pref = preferences?["scale:" + Id];
            if (pref != null && double.TryParse(pref, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s))
            {
                scale = s;
            }
            return value * scale + DisplayOffset;
        }
    }

    /// <summary>Registry of all known variables.</summary>
    public class VariablesManager
    {
        private readonly Dictionary<Guid, Variable> _variables = new Dictionary<Guid, Variable>();

        public static VariablesManager Instance { get; } = new VariablesManager();

        public Variable Register(Variable variable)
        {
            lock (_variables)
            {
                _variables[variable.Id] = variable;
            }
            return variable;
        }

        public Variable FindVariable(Guid id)
        {
            // Touch the constants so the general variables are registered.
            var unused = VariableConstants.Temperature;
            lock (_variables)
            {
                return _variables.TryGetValue(id, out var v) ? v : null;
            }
        }

        public bool Contains(Guid id) => FindVariable(id) != null;
    }

    /// <summary>The application's variable handling: preferences and registration of variables.</summary>
    public class VariablesHandler
    {
        public IVariablePreferences VariablePreferences { get; set; } = new VariablePreferences();

        /// <summary>Registers the variable if it is not known yet and returns it.</summary>
        public Variable EnsureVariable(Guid id, string name, string units, bool isHeatFlow = false)
        {
            return VariablesManager.Instance.FindVariable(id)
                   ?? VariablesManager.Instance.Register(new Variable(id, name, units) { IsHeatFlow = isHeatFlow });
        }
    }

    /// <summary>Implemented by the application object when it handles variables.</summary>
    public interface IVariablesApp
    {
        VariablesHandler VariablesHandler { get; }
    }

    /// <summary>Registry of the user-defined Cp standards, each exposed as a variable.</summary>
    public class CpStandardVariableFactory
    {
        private readonly Dictionary<Guid, ICpStandardEx> _standards = new Dictionary<Guid, ICpStandardEx>();

        public static CpStandardVariableFactory Instance { get; } = new CpStandardVariableFactory();

        public void Register(Guid variableId, string name, ICpStandardEx standard)
        {
            lock (_standards)
            {
                _standards[variableId] = standard;
            }
            if (!VariablesManager.Instance.Contains(variableId))
            {
                VariablesManager.Instance.Register(new Variable(variableId, name, "J/(g·°C)"));
            }
        }

        public List<Guid> GetCpUserVariables()
        {
            lock (_standards)
            {
                return _standards.Keys.ToList();
            }
        }

        public ICpStandardEx FromVariable(Guid variableId)
        {
            lock (_standards)
            {
                return _standards.TryGetValue(variableId, out var s) ? s : null;
            }
        }
    }
}

namespace CalroVex.Variables
{
    /// <summary>DSC-specific part of a signal's variable associations.</summary>
    public interface IMercuryDSCVariableAssociations
    {
        List<MercuryHeatFlowType> HeatFlowType { get; set; }
    }
}
