/*
 * Lays streets over the cells grid and prepares it for later stages. CreateBranchNoLoop grows a
 * street by random turns for a set number of steps, while CreateBranch walks from one street cell
 * toward another until it reaches it. Both turn back from the grid border through
 * SolveNextDirection. FindGoalCell marks the active cell farthest from rootCell as the goal, and
 * CalculateCellDistances then spreads distanceToGoal outward from it along connections to derive
 * biomeWeight, so the goal must be marked before distances are computed. OffsetNodes jitters cell
 * positions, and BalanceLighting dims overlapping LightMesh objects in the scene.
 */
namespace MapGenerator {

#region Using Statements
    using System.Collections.Generic;
    using UnityEngine;
    using System.Linq;

    using System.Collections;




#endregion

public partial class CityGenerator : MonoBehaviour
{
    /// <summary>
    /// Grows a street from a random cell in points for up to maxSteps cells, turning at random
    /// rather than toward a target; when addToSources is set, every cell it visits is added to
    /// points.
    /// </summary>
    private void CreateBranchNoLoop(List<CityGenerator.Cell> points, int maxSteps = 8, bool addToSources = false)
    {
        // Starting cells with four neighbors cannot branch, so the pick is redrawn; after 32
        // failed draws the method gives up without changing anything.
        CityGenerator.Cell cell = points[UnityEngine.Random.Range(0, points.Count)];
        for (int i = 32; cell.GetNeighbors().Count > 3; cell = points[UnityEngine.Random.Range(0, points.Count)])
        {
            i--;
            if (i <= 0)
            {
                return;
            }
        }
        bool hasOpenSide = false;
        List<int> list = new List<int>();
        // Side index j maps to a step of 0 = -x, 1 = -z, 2 = +x, 3 = +z. A null connection marks a
        // free side the street can leave through.
        for (int j = 0; j < 4; j++)
        {
            if (cell.connections[j] == null)
            {
                list.Add(j);
                hasOpenSide = true;
            }
        }
        if (!hasOpenSide)
        {
            return;
        }
        HashSet<CityGenerator.Cell> hashSet = new HashSet<CityGenerator.Cell>();
        int startDirection = list[UnityEngine.Random.Range(0, list.Count)];
        int iDirX;
        switch (startDirection)
        {
            case 0:
                iDirX = -1;
                break;
            case 2:
                iDirX = 1;
                break;
            default:
                iDirX = 0;
                break;
        }
        int iDirZ;
        switch (startDirection)
        {
            case 1:
                iDirZ = -1;
                break;
            case 3:
                iDirZ = 1;
                break;
            default:
                iDirZ = 0;
                break;
        }
        int x = cell.x;
        int currentY = cell.y;
        int x2 = x + iDirX;
        int nextY = currentY + iDirZ;
        int stepsSinceTurn = 0;
        int steps = 0;
        // Each pass steps one cell. stepsSinceTurn counts steps since the last turn and is reset at every
        // turn; steps counts them all and ends the street after maxSteps.
        do
        {
            // The current cell takes its own biome's street width, but only when it has no
            // positive spacing yet.
            if (this.cells[x, currentY].spacing <= 0f)
            {
                this.cells[x, currentY].spacing = this.activeBiomes[this.cells[x, currentY].biomeIndex].GetStreetWidth();
            }
            this.cells[x, currentY].isActive = true;
            hashSet.Add(this.cells[x, currentY]);
            x2 = x + iDirX;
            nextY = currentY + iDirZ;
            // Only interior cells, 1 to length-2 on each axis, may be entered, which keeps the
            // one-cell ring around the grid free.
            bool nextOffBorder = x2 < 1 || nextY < 1 || x2 > this.cells.GetLength(0) - 2 || nextY > this.cells.GetLength(1) - 2;
            int redirectAttempts = 0;
            // At most three redirects are tried. Returning here skips the addToSources step, so
            // cells already activated stay active but are not added to points.
            while (nextOffBorder)
            {
                redirectAttempts++;
                if (redirectAttempts >= 4)
                {
                    return;
                }
                this.SolveNextDirection(x, currentY, ref iDirX, ref iDirZ, false);
                x2 = x + iDirX;
                nextY = currentY + iDirZ;
                nextOffBorder = x2 < 1 || nextY < 1 || x2 > this.cells.GetLength(0) - 2 || nextY > this.cells.GetLength(1) - 2;
            }
            // The street stops before a cell owned by a disabled layout block, or by an active
            // block that refuses street connections.
            if (this.cells[x2, nextY].layoutBlock != null && ((this.cells[x2, nextY].isActive && !this.cells[x2, nextY].layoutBlock.allowStreetConnection) || this.cells[x2, nextY].layoutBlock.disabled))
            {
                break;
            }
            // The cell being entered records the link, given the cell left and the step taken from
            // it.
            this.cells[x2, nextY].SetConnection(this.cells[x, currentY], iDirX, iDirZ);
            this.cells[x2, nextY].isActive = true;
            if (this.cells[x2, nextY].spacing <= 0f)
            {
                // A newly entered cell without spacing takes the width of the biome it was entered
                // from, not its own biome.
                this.cells[x2, nextY].spacing = this.activeBiomes[this.cells[x, currentY].biomeIndex].GetStreetWidth();
            }
            x = x2;
            currentY = nextY;
            stepsSinceTurn++;
            // stepsSinceTurn is always at least 1 here, so the street turns whenever
            // RandomPercent(75) is true, and always on the third straight step.
            if ((stepsSinceTurn >= 1 && RandomPercent(75)) || stepsSinceTurn >= 3)
            {
                stepsSinceTurn = 0;
                if (iDirX == 0)
                {
                    iDirZ = 0;
                    // The turn is perpendicular to the current axis. Random.Range(0, 100) yields
                    // 50 odd and 50 even values, so each side is equally likely.
                    iDirX = ((UnityEngine.Random.Range(0, 100) % 2 != 0) ? -1 : 1);
                }
                else
                {
                    iDirX = 0;
                    iDirZ = ((UnityEngine.Random.Range(0, 100) % 2 != 0) ? -1 : 1);
                }
            }
        }
        while (++steps < maxSteps);
        // The set holds the start plus every cell a pass began from; the last cell reached is not
        // in it. With maxSteps 8 that is the start plus seven cells, while the eighth is active
        // but not added.
        if (addToSources)
        {
            List<CityGenerator.Cell> list2 = hashSet.ToList<CityGenerator.Cell>();
            for (int i2 = 0; i2 < list2.Count; i2++)
            {
                if (!points.Contains(list2[i2]))
                {
                    points.Add(list2[i2]);
                }
            }
        }
    }

    /// <summary>
    /// Joins two different cells from points with a street that wanders but turns toward the goal,
    /// then optionally adds the new street cells to points.
    /// </summary>
    private void CreateBranch(List<CityGenerator.Cell> points, bool updatePoints = true)
    {
        HashSet<CityGenerator.Cell> hashSet = new HashSet<CityGenerator.Cell>();
        // Two distinct cells are needed, one to start from and one to reach.
        if (points.Count < 2)
        {
            return;
        }
        CityGenerator.Cell cell = points[UnityEngine.Random.Range(0, points.Count)];
        int i = 32;
        for (; cell.GetNeighbors().Count > 3; cell = points[UnityEngine.Random.Range(0, points.Count)])
        {
            i--;
            if (i <= 0)
            {
                return;
            }
        }
        CityGenerator.Cell goal;
        i = 32;
        // The goal must differ from the start and have a free side, with the same limit of 32
        // draws.
        for (goal = points[UnityEngine.Random.Range(0, points.Count)]; goal.GetNeighbors().Count > 3 || goal == cell; goal = points[UnityEngine.Random.Range(0, points.Count)])
        {
            i--;
            if (i <= 0)
            {
                return;
            }
        }
        bool hasOpenSide = false;
        List<int> list = new List<int>();
        for (int j = 0; j < 4; j++)
        {
            if (cell.connections[j] == null)
            {
                list.Add(j);
                hasOpenSide = true;
            }
        }
        if (!hasOpenSide)
        {
            return;
        }
        int startDirection = list[UnityEngine.Random.Range(0, list.Count)];
        int iDirX;
        switch (startDirection)
        {
            case 0:
                iDirX = -1;
                break;
            case 2:
                iDirX = 1;
                break;
            default:
                iDirX = 0;
                break;
        }
        int iDirZ;
        switch (startDirection)
        {
            case 1:
                iDirZ = -1;
                break;
            case 3:
                iDirZ = 1;
                break;
            default:
                iDirZ = 0;
                break;
        }
        int x = cell.x;
        int currentY = cell.y;
        int x2 = x + iDirX;
        int nextY = currentY + iDirZ;
        int stepsSinceTurn = 0;
        do
        {
            if (this.cells[x, currentY].spacing <= 0f)
            {
                this.cells[x, currentY].spacing = this.activeBiomes[this.cells[x, currentY].biomeIndex].GetStreetWidth();
            }
            this.cells[x, currentY].isActive = true;
            hashSet.Add(this.cells[x, currentY]);
            x2 = x + iDirX;
            nextY = currentY + iDirZ;
            bool nextOffBorder = x2 < 1 || nextY < 1 || x2 > this.cells.GetLength(0) - 2 || nextY > this.cells.GetLength(1) - 2;
            int redirectAttempts = 0;
            while (nextOffBorder)
            {
                redirectAttempts++;
                if (redirectAttempts >= 4)
                {
                    return;
                }
                this.SolveNextDirection(x, currentY, ref iDirX, ref iDirZ, false);
                x2 = x + iDirX;
                nextY = currentY + iDirZ;
                nextOffBorder = x2 < 1 || nextY < 1 || x2 > this.cells.GetLength(0) - 2 || nextY > this.cells.GetLength(1) - 2;
            }
            // Unlike CreateBranchNoLoop, only allowStreetConnection is checked here, whether or
            // not the cell is active, and a disabled block does not stop the walk.
            if (this.cells[x2, nextY].layoutBlock != null && !this.cells[x2, nextY].layoutBlock.allowStreetConnection)
            {
                break;
            }
            this.cells[x2, nextY].SetConnection(this.cells[x, currentY], iDirX, iDirZ);
            this.cells[x2, nextY].isActive = true;
            if (this.cells[x2, nextY].spacing <= 0f)
            {
                this.cells[x2, nextY].spacing = this.activeBiomes[this.cells[x, currentY].biomeIndex].GetStreetWidth();
            }
            x = x2;
            currentY = nextY;
            stepsSinceTurn++;
            if ((stepsSinceTurn >= 1 && RandomPercent(75)) || stepsSinceTurn >= 3)
            {
                stepsSinceTurn = 0;
                if (iDirX == 0)
                {
                    iDirZ = 0;
                    // Turns aim at the goal on the new axis. For example, goal.x - x = -3 gives
                    // -1. Mathf.Sign returns 1 for 0, so when the axis is already aligned the step
                    // goes positive.
                    iDirX = (int)Mathf.Sign((float)(goal.x - x));
                }
                else
                {
                    iDirX = 0;
                    iDirZ = (int)Mathf.Sign((float)(goal.y - currentY));
                }
            }
        }
        while (this.cells[x, currentY] != goal);
        if (!updatePoints)
        {
            return;
        }
        // The goal itself is not in the set, because passes add the cell they start from.
        List<CityGenerator.Cell> list2 = hashSet.ToList<CityGenerator.Cell>();
        for (int i2 = 0; i2 < list2.Count; i2++)
        {
            if (!points.Contains(list2[i2]))
            {
                points.Add(list2[i2]);
            }
        }
        // A cell with four neighbors would be rejected by every later pick, so it is dropped from
        // the pool.
        if (cell.GetNeighbors().Count == 4)
        {
            points.Remove(cell);
        }
        if (goal.GetNeighbors().Count == 4)
        {
            points.Remove(goal);
        }
    }

    /// <summary>
    /// Swaps the walk to the other axis and chooses a sign. With doNotCompact it chooses at random;
    /// otherwise it heads toward nearby active cells, then toward rootCell.
    /// </summary>
    private void SolveNextDirection(int x, int y, ref int dirX, ref int dirY, bool doNotCompact = false)
    {
        if (dirX != 0)
        {
            dirX = 0;
            if (doNotCompact)
            {
                dirY = ((!RandomPercent(50)) ? 1 : -1);
                return;
            }
            // Offsets run -3, -2, -1, 1, 2, 3, so an active cell on the negative side wins over
            // one on the positive side at any distance.
            for (int i = -3; i <= 3; i++)
            {
                if (i != 0)
                {
                    // Indexes outside the grid throw, and the empty catch simply skips those
                    // offsets.
                    try
                    {
                        if (this.cells[x, y + i].isActive)
                        {
                            dirY = (int)Mathf.Sign((float)i);
                            return;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // With no rootCell and no active cell in range, dirY keeps the value it came in with.
            if (this.rootCell != null)
            {
                // Below or above root, the walk heads back toward root's row 99 percent of the
                // time. dirX is 0 at this point, so the check looks at the cell directly ahead on
                // the new axis and flips the sign if that cell is taken.
                if (y > this.rootCell.y)
                {
                    dirY = (RandomPercent(99) ? -1 : 1);
                    if (this.cells[x + dirX, y + dirY].isActive)
                    {
                        dirY *= -1;
                        return;
                    }
                    return;
                }
                else
                {
                    dirY = (RandomPercent(99) ? 1 : -1);
                    if (this.cells[x + dirX, y + dirY].isActive)
                    {
                        dirY *= -1;
                        return;
                    }
                    return;
                }
            }
        }
        else
        {
            dirY = 0;
            if (doNotCompact)
            {
                dirX = ((!RandomPercent(50)) ? 1 : -1);
                return;
            }
            for (int j = -3; j <= 3; j++)
            {
                if (j != 0)
                {
                    try
                    {
                        if (this.cells[x + j, y].isActive)
                        {
                            dirX = (int)Mathf.Sign((float)j);
                            return;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Same choice on the x axis: head toward root's column, then reverse if the cell ahead
            // is already active.
            if (this.rootCell != null)
            {
                if (x > this.rootCell.x)
                {
                    dirX = (RandomPercent(99) ? -1 : 1);
                    if (this.cells[x + dirX, y + dirY].isActive)
                    {
                        dirX *= -1;
                        return;
                    }
                }
                else
                {
                    dirX = (RandomPercent(99) ? 1 : -1);
                    if (this.cells[x + dirX, y + dirY].isActive)
                    {
                        dirX *= -1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Jitters every cell position in the horizontal plane by a random amount.
    /// </summary>
    private void OffsetNodes(float maxOffset = 0.25f)
    {
        float offsetFactor = 0.25f;
        for (int i = 0; i < this.cellLength; i++)
        {
            int cellX = this.X(i);
            int cellY = this.Y(i);
            this.cells[cellX, cellY].GetNeighbors();
            // A random unit XZ direction is scaled by CELL_SIZE, Clamp01(maxOffset), 0.25 and a
            // random factor in [-1, 1]. With the default of 0.25, the shift is at most CELL_SIZE ×
            // 0.0625.
            Vector3 b = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)).normalized * (float)CELL_SIZE * Mathf.Clamp01(maxOffset) * offsetFactor * UnityEngine.Random.Range(-1f, 1f);
            this.cells[cellX, cellY].position += b;
        }
    }

    /// <summary>
    /// Fills distanceToGoal from the first goal cell, then turns it into a 0 to 1 biomeWeight
    /// relative to the start cell.
    /// </summary>
    private void CalculateCellDistances()
    {
        CityGenerator.Cell cell = null;
        // Scans in index order and uses the first cell flagged isGoal.
        for (int i = 0; i < this.cellLength; i++)
        {
            int x = this.X(i);
            int y = this.Y(i);
            if (this.cells[x, y].isGoal)
            {
                cell = this.cells[x, y];
                break;
            }
            if (cell != null)
            {
                break;
            }
        }
        if (cell != null)
        {
            // Each cell keeps the count from the first connection path that reaches it in
            // depth-first order, which is not necessarily the fewest steps.
            this.SetDistanceRecursive(cell, 0);
        }
        // If several cells are flagged isStart, the last one scanned decides the value. If none is
        // flagged, it stays 1.
        int startDistance = 1;
        for (int j = 0; j < this.cellLength; j++)
        {
            int x2 = this.X(j);
            int y2 = this.Y(j);
            if (this.cells[x2, y2].isStart)
            {
                startDistance = this.cells[x2, y2].distanceToGoal;
            }
        }
        for (int k = 0; k < this.cellLength; k++)
        {
            int x3 = this.X(k);
            int y3 = this.Y(k);
            // Weight falls linearly from 1 at the goal to 0 at the start's distance and beyond.
            // With a start distance of 10, a cell at 4 gets 0.6, and one at 15 gets 0. A negative
            // distance clamps to 0 and gives weight 1.
            this.cells[x3, y3].biomeWeight = 1f - Mathf.Clamp01((float)this.cells[x3, y3].distanceToGoal / (float)startDistance);
        }
    }

    /// <summary>
    /// Picks the active interior cell farthest from rootCell that still has a free side. It then
    /// tries to push the goal one cell further into an inactive neighbor and marks the goal and its
    /// linked cells as streets.
    /// </summary>
    private CityGenerator.Cell FindGoalCell()
    {
        float farthestDistance = 0f;
        CityGenerator.Cell cell = null;
        if (cell == null)
        {
            farthestDistance = 0f;
            for (int i = 1; i < this.cells.GetLength(0) - 1; i++)
            {
                for (int j = 1; j < this.cells.GetLength(1) - 1; j++)
                {
                    if (this.cells[i, j].isActive && this.cells[i, j] != this.rootCell && this.cells[i, j].GetNeighbors().Count < 4)
                    {
                        float distanceFromRoot = Vector3.Distance(this.rootCell.position, this.cells[i, j].position);
                        // The strict comparison keeps the first cell found on ties, scanning x
                        // outer and y inner.
                        if (distanceFromRoot > farthestDistance)
                        {
                            farthestDistance = distanceFromRoot;
                            cell = this.cells[i, j];
                        }
                    }
                }
            }
            // Sides are tried in the order -x, -z, +x, +z, and only the first inactive neighbor is
            // used. If all four are active, the farthest cell stays the goal.
            for (int l = 0; l < 4; l++)
            {
                int stepX;
                switch (l)
                {
                    case 0:
                        stepX = -1;
                        break;
                    case 2:
                        stepX = 1;
                        break;
                    default:
                        stepX = 0;
                        break;
                }
                int stepY;
                switch (l)
                {
                    case 1:
                        stepY = -1;
                        break;
                    case 3:
                        stepY = 1;
                        break;
                    default:
                        stepY = 0;
                        break;
                }
                // The new cell is linked back to the old goal using the same argument order as the
                // street walkers, and then becomes the goal.
                if (!this.cells[cell.x + stepX, cell.y + stepY].isActive)
                {
                    cell.SetConnection(this.cells[cell.x + stepX, cell.y + stepY], -stepX, -stepY);
                    cell = this.cells[cell.x + stepX, cell.y + stepY];
                    cell.isActive = true;
                    List<CityGenerator.Cell> neighbors = cell.GetNeighbors();
                    cell.centerPont = Vector3.zero;
                    for (int j = 0; j < neighbors.Count; j++)
                    {
                        // spacing is not reset first, so any existing value is summed with the
                        // neighbors' values before the average is taken.
                        cell.spacing += neighbors[j].spacing;
                        // Each neighbor is paired with the next one, wrapping to the first. A
                        // single neighbor is paired with itself.
                        int index = (j + 1) % neighbors.Count;
                        float curveStart;
                        float curveEnd;
                        this.SolveCurve(out curveStart, out curveEnd, cell, neighbors[j], neighbors[index], 0.3333f, 1.5f, 1.5f);
                        cell.centerPont += GetPoint(cell, neighbors[j], neighbors[index], 0.5f, 0f, this.streetCurve, this.streetSteepFix, curveStart, curveEnd);
                    }
                    cell.centerPont /= (float)neighbors.Count;
                    cell.spacing /= (float)neighbors.Count;
                    break;
                }
            }
        }
        // The goal's connected cells become streets too, so the goal never stands alone.
        cell.isGoal = true;
        cell.cellType = CityGenerator.Cell.CellType.Street;
        for (int l = 0; l < 4; l++)
        {
            if (cell.connections[l] != null)
            {
                cell.connections[l].cellType = CityGenerator.Cell.CellType.Street;
            }
        }
        return cell;
    }

    /// <summary>
    /// Stops at any cell whose distanceToGoal is above -1, so only cells still at -1 or below are
    /// set. This also ends the recursion on loops.
    /// </summary>
    private void SetDistanceRecursive(CityGenerator.Cell root, int distance)
    {
        if (root.distanceToGoal > -1)
        {
            return;
        }
        root.distanceToGoal = distance;
        for (int i = 0; i < 4; i++)
        {
            if (root.connections[i] != null)
            {
                this.SetDistanceRecursive(root.connections[i], distance + 1);
            }
        }
    }

    private int manhattanDistance(int rx, int ry, int tx, int ty)
    {
        return Mathf.Abs(tx - rx) + Mathf.Abs(ty - ry);
    }

    /// <summary>
    /// Drops height so that light distances are measured in the XZ plane only.
    /// </summary>
    private Vector3 Flat(Vector3 v)
    {
        v.y = 0f;
        return v;
    }


    /// <summary>
    /// For each pair of lights whose radii overlap on the ground plane, dims the brighter one.
    /// </summary>
    private IEnumerator BalanceLighting(float dimRate = 0.975f)
    {
        LightMesh[] lightMeshes = UnityEngine.Object.FindObjectsOfType<LightMesh>();
        for (int i = 0; i < lightMeshes.Length; i++)
        {
            for (int j = 0; j < lightMeshes.Length; j++)
            {
                if (i != j)
                {
                    float flatDistance = Vector3.Distance(this.Flat(lightMeshes[i].transform.position), this.Flat(lightMeshes[j].transform.position));
                    // Each unordered pair is visited twice, as (i, j) and (j, i).
                    if (flatDistance < lightMeshes[i].radius + lightMeshes[j].radius)
                    {
                        // The factor is 1 at distance 0 and approaches dimRate as the lights only
                        // just touch. With radii 5 and 5 at distance 5, it is Lerp(1, 0.975, 0.5)
                        // = 0.9875.
                        float t = Mathf.Lerp(1f, dimRate, flatDistance / (lightMeshes[i].radius + lightMeshes[j].radius));
                        // On equal actualIntensity, light i is dimmed. The new value scales
                        // internal_intensity, not actualIntensity.
                        if (lightMeshes[i].actualIntensity < lightMeshes[j].actualIntensity)
                        {
                            lightMeshes[j].SetIntensity(lightMeshes[j].internal_intensity * t);
                        }
                        else
                        {
                            lightMeshes[i].SetIntensity(lightMeshes[i].internal_intensity * t);
                        }
                    }
                }
            }
        }
        // All work finishes before this first yield, so a started coroutine does it in the frame
        // it is started.
        yield return null;
    }
}
}
