/*
 * Runs simulated annealing over an IPackingFunction. The temperature falls geometrically from
 * tempMax to tempMin over nSteps. Every improvement is kept, and a worse move is kept with
 * probability exp(-delta/T); rejected moves are undone. A copy of the lowest-energy state seen is
 * returned, and cancellation stops early with the best state found so far.
 */
using System;
using System.Threading;
using Dental.Utils.Core;

namespace Dental.CAD.Logic.PrSt.Anneal;

public class PackingSolver
{
    private readonly int _nSteps;
    private readonly float _tempMax;
    private readonly float _tempMin;

    public PackingSolver(int nSteps, float tempMax, float tempMin)
    {
        _nSteps = nSteps;
        _tempMax = tempMax;
        _tempMin = tempMin;
    }

    public IState Solve(IPackingFunction func, CancellationToken ct = default)
    {
        using var _ = new ProgressRegion(_nSteps);
        IState bestState = func.State().Copy();
        
        // An initial layout with overlaps is returned as a copy, unchanged and without annealing.
        if (!func.ValidState()) return bestState;

        float lastEnergy = func.Energy();
        float bestEnergy = func.Energy();
        // Gives T(n) = tempMax * (tempMin/tempMax)^n, so n = 0 yields tempMax and n = 1 yields
        // tempMin. For example, with 1 and 0.01 the halfway temperature is 0.1.
        float lg = -MathF.Log(_tempMax / _tempMin);
        Random rand = new();
        
        for (int t = 0; t < _nSteps; t++)
        {
            if (ct.IsCancellationRequested) break;
            float n = (float) t / (_nSteps - 1);
            float currentTemp = _tempMax * MathF.Exp(lg * n);

            func.Change();
            float energy = func.Energy();
            float diffEnergy = energy - lastEnergy;
            // Example: delta 0.1 at temperature 0.1 gives exp(-1), about 0.37, so that worse move
            // is kept about 37% of the time.
            if (diffEnergy > 0 && Math.Exp(-diffEnergy / currentTemp) < rand.NextDouble())
            {
                func.UndoLastChange();
            }
            else
            {
                lastEnergy = energy;
                if (energy < bestEnergy)
                {
                    bestEnergy = energy;
                    bestState = func.State().Copy();
                }
            }
            
            _.Increment();
        }

        return bestState;
    }
}
