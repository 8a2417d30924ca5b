#!/usr/bin/env python3
"""Writes the prepared runs of the example (python3 make_runs.py, in this folder).

Each run is simulated on a model of a T-zero DSC cell: the base (T0 sensor) follows the temperature programme, the
sample and reference platforms follow it through thermal resistances Rs, Rr (K/W) with heat capacities Cs, Cr (J/K)
plus whatever sits on them (sapphire disks, pans, samples). Signals are written in the units the plug-in's analysis
takes: time s, temperatures degC, deltaT signals V (type E thermocouple), heat flow W, heat capacity J/K.
"""
import math
import random

E_POS = [0.0, 5.8665508710E+01, 4.5032275582E-02, 2.8908407212E-05, -3.3056896652E-07, 6.5024403270E-10,
         -1.9197495504E-13, -1.2536600497E-15, 2.1489217569E-18, -1.4388041782E-21, 3.5960899481E-25]


def seebeck(t):
    """Type E thermocouple dE/dT, V/degC (NIST ITS-90 polynomial, t >= 0 degC)."""
    return sum(i * c * t ** (i - 1) for i, c in enumerate(E_POS) if i) * 1e-6


def shomate(k, a, b, c, d, e):
    t = k / 1000.0
    return a + b * t + c * t * t + d * t ** 3 + e / (t * t)


def cp_sapphire(t):
    """alpha-Al2O3, J/(g K) (NIST Shomate fit)."""
    return shomate(t + 273.15, 102.4290, 38.74980, -15.91090, 2.628181, -3.007551) / 101.961


def cp_aluminum(t):
    """Aluminium, J/(g K) (NIST Shomate fit)."""
    return shomate(t + 273.15, 28.08920, -5.414849, 8.560423, 3.427370, -0.277375) / 26.9815


def cp_indium(t):
    return 0.233 + 1.0e-4 * (t - 25)


# cell: platform resistances (K/W) and heat capacities (J/K), slightly temperature dependent and unequal
def rs(t): return 95.0 * (1 + 6e-4 * t)
def rr(t): return 100.0 * (1 + 5e-4 * t)
def cs(t): return 0.0060 * (1 + 1.2e-3 * t)
def cr(t): return 0.0063 * (1 + 1.1e-3 * t)


def programme(segments):
    """segments: (id, kind, a, b): 'iso'/'equ' hold a degC for b s; 'ramp' from the current temperature to a at b degC/min.
    Returns [(id, kind, t_start, t_end, T(t))]."""
    out, t, temp = [], 0.0, None
    for sid, kind, a, b in segments:
        if kind == 'ramp':
            t0, T0, rate = t, temp, b / 60.0
            dur = abs(a - T0) / rate
            sign = 1 if a >= T0 else -1
            out.append((sid, kind, t, t + dur, lambda x, t0=t0, T0=T0, r=rate * sign: T0 + r * (x - t0)))
            t, temp = t + dur, a
        else:
            temp = a
            out.append((sid, kind, t, t + b, lambda x, T=a: T))
            t += b
    return out


def simulate(prog, interval, sample=lambda T: 0.0, reference=lambda T: 0.0, melt=None, seed=1):
    """Integrates the cell; yields per recorded point a dict of values. sample/reference: extra heat capacity (J/K)
    on each platform; melt: (mass g, onset degC, enthalpy J/g, R pan K/W) of a melting standard on the sample side."""
    rnd = random.Random(seed)
    T_first = prog[0][4](0.0)
    ts = tr = tp = trp = T_first
    melted = 0.0
    dt = 0.01
    t, rows = 0.0, []
    for sid, kind, start, end, T0f in prog:
        seg = []
        next_rec = start
        while t <= end + 1e-9:
            T0 = T0f(t)
            q_melt = 0.0
            if melt:
                m, tm, dh, rp = melt
                # pan + sample on the sample platform through rp; the sample holds at tm while it melts
                q_pan = (ts - tp) / rp
                if tp >= tm and melted < m * dh:
                    q_melt = q_pan
                    melted += q_melt * dt
                    tp = tm + q_pan * 5.0  # the sample's own thermal resistance
                else:
                    tp += q_pan / (0.045 + m * cp_indium(tp)) * dt
                q_out = q_pan
                q_ref = (ts - trp) / rp  # the empty reference pan
                trp += q_ref / 0.045 * dt
            else:
                q_ref = 0.0
                q_out = 0.0
            dts = ((T0 - ts) / rs(ts) - q_out) / (cs(ts) + sample(ts)) * dt
            dtr = ((T0 - tr) / rr(tr)) / (cr(tr) + reference(tr)) * dt
            if t >= next_rec - 1e-9:
                seg.append(dict(t=t, T0=T0, Ts=ts, Tr=tr, Tp=tp, q=q_out - q_ref, n=rnd.gauss(0, 1)))
                next_rec += interval
            ts = T0 if melt else ts + dts  # with a melting standard the sample sensor follows the programme
            tr += dtr
            t += dt
        rows.append((sid, kind, seg))
    return rows


def write(name, header, rows, columns, comment):
    with open(name, 'w') as f:
        f.write('# ' + comment + '\n')
        for k, v in header.items():
            f.write(f'{k}: {v}\n')
        for sid, kind, seg in rows:
            label = {'iso': 'Isothermal', 'equ': 'IsoMessage', 'ramp': 'Ramp'}[kind]
            f.write(f'\nsegment {sid:x} {label}\ncolumns {" ".join(c for c, _ in columns)}\n')
            for p in seg:
                f.write(' '.join(fmt(p) for _, fmt in columns) + '\n')


def g(x, d=6):
    return f'{x:.{d}g}'


TIME = ('KEY_EXPT_APP_TIME', lambda p: g(p['t'], 5))
TEMP = ('KEY_TC', lambda p: g(p['Ts']))
# T-zero signals: sample temperature, T0, deltaT = Ts - Tr and deltaT0 = T0 - Ts in V (small thermocouple offsets, noise)
TZERO = [TIME, TEMP, ('KEY_SAMPLE_UNC', lambda p: g(p['Ts'])),
         ('KEY_EXPERIMENT_TC_UNCORRECTED', lambda p: g(p['T0'])),
         ('KEY_MDSC_DELTATUNCUVFILT', lambda p: g((p['Ts'] - p['Tr']) * seebeck(p['Ts']) + 3e-7 + 2e-9 * p['Ts'] + 2e-9 * p['n'], 4)),
         ('KEY_MDSC_DELTAT0UNCUVFILT', lambda p: g((p['T0'] - p['Ts']) * seebeck(p['Ts']) - 1e-7 + 2e-9 * p['n'], 4))]

TZ_PROG = [(0x30004, 'iso', 10, 60), (0x30006, 'ramp', 310, 20), (0x30004, 'iso', 310, 60)]

baseline = simulate(programme(TZ_PROG), 2.0)
write('tzero-baseline.run', {'TestType': 'INITTZERO', 'HeatFlowType': 'T4P', 'SampleName': 'Tzero baseline (empty cell)'},
      baseline, TZERO, 'T-zero calibration, run 1: empty cell, 10 -> 310 degC at 20 degC/min')
write('tzero-sapphire.run', {'TestType': 'INITTZERO', 'HeatFlowType': 'T4P', 'SampleName': 'Tzero sapphire',
                             'SampleMass': 25.12, 'ReferenceMass': 22.04},
      simulate(programme(TZ_PROG), 2.0, lambda T: 0.02512 * cp_sapphire(T), lambda T: 0.02204 * cp_sapphire(T), seed=2),
      TZERO, 'T-zero calibration, run 2: sapphire disks on both platforms (25.12 mg sample side, 22.04 mg reference side)')
write('t1.run', {'TestType': 'INITT1', 'HeatFlowType': 'T1', 'SampleName': 'T1 baseline (empty cell)'},
      baseline, TZERO[:3] + [TZERO[4]], 'T1 calibration: empty cell, 10 -> 310 degC at 20 degC/min (deltaT against temperature)')

# Indium melt, 5.12 mg in a Tzero aluminium pan (reference: empty pan of the same mass). Heat flow into the sample pan
# less the reference pan's, endotherm down; each heat-flow type reads it with its own (uncalibrated) cell constant.
IN_PROG = [(0x30001, 'equ', 145, 20), (0x30006, 'ramp', 170, 10)]
m_in = 0.00512
indium = simulate(programme(IN_PROG), 0.5, melt=(m_in, 156.6, 28.71, 30.0), seed=3)
def hf(p, k): return g(-k * p['q'] + 1e-6 * p['n'], 5)
write('indium.run', {'TestType': 'DscTemperatureCalibration', 'HeatFlowType': 'T4P', 'Standard': 'Indium',
                     'SampleName': 'Indium', 'SampleMass': 5.12, 'SamplePanMass': 49.9, 'ReferencePanMass': 50.1},
      indium, [TIME, TEMP, ('KEY_SAMPLE_PAN_UNC_CALIB', lambda p: g(p['Tp'] + 0.9)), ('KEY_SAMPLE_UNC_CALIB', lambda p: g(p['Ts'] + 0.7)),
               ('KEY_HEAT_FLOW_T4P_FILT', lambda p: hf(p, 0.97)), ('KEY_HEATFLOWT4FILT', lambda p: hf(p, 0.95)),
               ('KEY_HEATFLOWT1FILT', lambda p: hf(p, 0.92))],
      'Temperature / cell constant calibration: indium (5.12 mg) melting, 145 -> 170 degC at 10 degC/min')

# Verification of the temperature calibration: a MeasureTemperature test (run on the calibration's template) of a second
# indium sample in the calibrated cell. The cell reports the temperature (KEY_TC) as the sample sensor's reading corrected
# by the applied table and the heat flow (KEY_HEATFLOW) as the raw T4P one times the applied cell constant (what
# `sequence runs/indium.run` applies: onset 157.54 -> 156.6 degC, Kcell T4P 1.1357).
write('indium-verify.run', {'TestType': 'MeasureTemperature', 'Template': 'DscTemperatureCalibration', 'HeatFlowType': 'T4P',
                            'Standard': 'Indium', 'SampleName': 'Indium check', 'SampleMass': 4.98, 'SamplePanMass': 50.0,
                            'ReferencePanMass': 50.1},
      simulate(programme(IN_PROG), 0.5, melt=(0.00498, 156.6, 28.71, 30.0), seed=10),
      [TIME, ('KEY_TC', lambda p: g(p['Ts'] + 0.7 + 156.6 - 157.54)), ('KEY_SAMPLE_UNC_CALIB', lambda p: g(p['Ts'] + 0.7)),
       ('KEY_HEATFLOW', lambda p: hf(p, 0.97 * 1.1357)), ('KEY_HEAT_FLOW_T4P_FILT', lambda p: hf(p, 0.97))],
      'Temperature calibration verification: indium (4.98 mg) in the calibrated cell, 145 -> 170 degC at 10 degC/min')

# Heat capacity: the same 0 -> 300 degC programme at 20 degC/min for an empty pan, sapphire and aluminium; heat flow
# (W) and the direct heat capacity (J/K, read 4 % high before calibration) of what is in the sample pan.
CP_PROG = [(0x30001, 'equ', 0, 15), (0x30006, 'ramp', 300, 20), (0x30004, 'iso', 300, 30)]
def cp_run(name, header, cp, mass, seed, comment, test='MS_HEATCAP_MANUAL_EDIT'):
    beta = 20 / 60.0
    rows = simulate(programme(CP_PROG), 3.0, lambda T: mass * cp(T), seed=seed)
    ramp = lambda p: (1 - math.exp(-max(p['t'] - 15, 0) / 2.0)) * (1.0 if p['t'] < 915 else math.exp(-(p['t'] - 915) / 2.0))
    cols = [TIME, TEMP, ('KEY_SAMPLEPANTC', lambda p: g(p['Ts'] - 0.3)),
            ('KEY_DIRECTHEATCAPACITY_UNC', lambda p: g(1.04 * (mass * cp(p['Ts']) + 2e-4) + 2e-6 * p['n'], 5)),
            ('KEY_HEATFLOW', lambda p: g(-(0.97 * (mass * cp(p['Ts']) + 2e-4) * beta * ramp(p) + 1e-6 * p['n']), 5))]
    write(name, dict({'TestType': test, 'HeatFlowType': 'T4P', 'SamplePanMass': 49.8, 'ReferencePanMass': 50.0}, **header),
          rows, cols, comment)

cp_run('cp-sapphire.run', {'Standard': 'Sapphire', 'SampleName': 'Sapphire', 'SampleMass': 25.12}, cp_sapphire, 0.02512, 4,
       'Heat capacity calibration: sapphire 25.12 mg, 0 -> 300 degC at 20 degC/min')
cp_run('cp-baseline.run', {'SampleName': 'Empty pan'}, lambda T: 0.0, 0.0, 5,
       'Heat capacity, three-run method, run 1: empty pan, 0 -> 300 degC at 20 degC/min', 'TempRamp')
cp_run('cp-aluminium.run', {'SampleName': 'Aluminium', 'SampleMass': 18.45}, cp_aluminum, 0.01845, 6,
       'Heat capacity, three-run method, sample: aluminium 18.45 mg, 0 -> 300 degC at 20 degC/min', 'TempRamp')

# Modulated heat capacity: sapphire, reversing heat capacity (J/K, read 3 % high) while ramping 0 -> 200 at 5 degC/min
MOD_PROG = [(0x30001, 'equ', 0, 40), (0x30006, 'ramp', 200, 5), (0x30004, 'iso', 200, 40)]
write('cp-sapphire-modulated.run', {'TestType': 'MS_HEATCAP_MODULATED_EDIT', 'HeatFlowType': 'T4P', 'Standard': 'Sapphire',
                                    'SampleName': 'Sapphire', 'SampleMass': 25.12, 'SamplePanMass': 49.8, 'ReferencePanMass': 50.0},
      simulate(programme(MOD_PROG), 8.0, seed=7),
      [TIME, TEMP, ('KEY_UNCORR_REV_HEFT_PRESPECIFIED_FINAL', lambda p: g(1.03 * 0.02512 * cp_sapphire(p['Ts']) + 2e-6 * p['n'], 5))],
      'Modulated heat capacity calibration: sapphire 25.12 mg, 0 -> 200 degC at 5 degC/min')

# Baseline verification: empty cell with pans; heat flow from the platform imbalance (W)
BV_PROG = [(0x30001, 'equ', 20, 30), (0x30006, 'ramp', 320, 20), (0x30004, 'iso', 320, 30)]
bv = simulate(programme(BV_PROG), 4.0, lambda T: 0.0449 * cp_aluminum(T), lambda T: 0.0451 * cp_aluminum(T), seed=8)
write('baseline-verification.run', {'TestType': 'BaselineVerification', 'HeatFlowType': 'T4P', 'SampleName': 'Baseline check',
                                    'SamplePanMass': 44.9, 'ReferencePanMass': 45.1},
      bv, [TIME, TEMP, ('KEY_HEATFLOW', lambda p: g((p['T0'] - p['Ts']) / rs(p['Ts']) - (p['T0'] - p['Tr']) / rr(p['Tr']), 4))],
      'Baseline verification: empty Tzero pans, 20 -> 320 degC at 20 degC/min')
write('mfg-baseline.run', {'TestType': 'TriosBaseline', 'Template': 'BaselineVerification', 'HeatFlowType': 'T4P',
                           'SampleName': 'Manufacturing baseline', 'SamplePanMass': 44.9, 'ReferencePanMass': 45.1},
      simulate(programme([(0x30004, 'iso', 20, 120), (0x30006, 'ramp', 320, 20), (0x30004, 'iso', 320, 60)] * 2), 4.0, lambda T: 0.0449 * cp_aluminum(T), lambda T: 0.0451 * cp_aluminum(T), seed=8),
      [TIME, TEMP, ('KEY_HEATFLOW', lambda p: g((p['T0'] - p['Ts']) / rs(p['Ts']) - (p['T0'] - p['Tr']) / rr(p['Tr']) + 2e-7 * p['n'], 4))],
      'Manufacturing baseline: two cycles of 20 degC 2 min, 20 -> 320 degC at 20 degC/min, 320 degC 1 min, '
      'run as a manufacturing test (TriosBaseline)')

# Stability: low isothermal, ramp, high isothermal; deltaT and deltaT0 (V) of the empty cell
ST_PROG = [(0x30004, 'iso', 50, 180), (0x30006, 'ramp', 150, 20), (0x30004, 'iso', 150, 180)]
write('stability.run', {'TestType': 'StabilityVerification', 'HeatFlowType': 'T4P', 'SampleName': 'Stability'},
      simulate(programme(ST_PROG), 3.0, seed=9),
      [TIME, TEMP, ('KEY_DELTATUV', lambda p: g((p['Ts'] - p['Tr']) * seebeck(p['Ts']), 4)),
       ('KEY_DELTAT0UV', lambda p: g((p['T0'] - p['Ts']) * seebeck(p['Ts']), 4))],
      'Manufacturing stability: empty cell, 50 degC 3 min, 50 -> 150 degC at 20 degC/min, 150 degC 3 min')
