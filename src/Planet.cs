/*
 * Builds a sphere of five- and six-sided cells and answers game queries about it: ray picking,
 * neighbour tests, random cell choice, breadth-first paths and highlight display. Awake runs a
 * fixed chain: an icosahedron on the unit sphere, two rounds of splitting each triangle into four,
 * a Face record per triangle with its three edge neighbours, and then one Cell per vertex whose
 * corners are the centres of the triangles around that vertex. Each step reads the lists the one
 * before it filled, so the order cannot change. Cells are addressed everywhere by their index in
 * geoCells, with -1 meaning none. Game code sets their walkable, empty, water and playerID flags,
 * and the random pickers and highlight methods read them. SavePlanet and LoadPlanet write and read
 * vertex, face and cell data as one value per text line.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using UnityEngine;

using Debug = UnityEngine.Debug;

public sealed class Planet : MonoSingleton<Planet> {

  private class Face {
    /// <summary>
    /// Vertex indices of the triangle, in winding order.
    /// </summary>
    public int va, vb, vc;
    /// <summary>
    /// Face across edge va→vb, vb→vc and vc→va respectively, or -1 when the search found no match.
    /// </summary>
    public int na, nb, nc;

    /// <summary>
    /// Centroid pushed out to the unit sphere; it becomes a corner of each cell around this
    /// triangle.
    /// </summary>
    public Vector3 center;
  }

  /// <summary>
  /// Found in Awake on this object or a child; nothing in this class reads it afterwards.
  /// </summary>
  public Collider myCollider;

  // Icosahedron.
  private List<Vector3> icoVertices;
  /// <summary>
  /// Flat triangle list, three entries per face; subdivision overwrites it in place and appends to
  /// it.
  /// </summary>
  private List<int> icoIndices;
  private List<Face> icoFaces;
  /// <summary>
  /// Maps an edge key to the index of a split point on that edge; it starts empty each round, so it
  /// holds only that round's edges.
  /// </summary>
  private Dictionary<int, int> icoIndexCache;

  // Geodesic cells.
  private List<Cell> geoCells;
  /// <summary>
  /// Filled only by CreateGeoMesh.
  /// </summary>
  private List<Vector3> geoVertices;
  private List<int> geoIndices;

  // Component.
  private Renderer myRenderer;

  // Cell material.
  private Material cellMaterial;

  /// <summary>
  /// Cells whose tile or highlight renderer was switched on, so ClearHighlight can switch them off;
  /// a cell may appear more than once.
  /// </summary>
  private List<int> highlightedCells = new List<int>();

  /// <summary>
  /// φ ≈ 1.618; the points (±φ, ±1, 0), (0, ±φ, ±1) and (±1, 0, ±φ) are the twelve icosahedron
  /// corners.
  /// </summary>
  private readonly float kGoldenRatio = (1f + Mathf.Sqrt(5f)) * 0.5f;
  /// <summary>
  /// Scales both tile and highlight offsets and positions, so corners land at radius 0.9925 instead
  /// of 1.
  /// </summary>
  private readonly float kTileMagicScale = 0.9925f;

  // -
  // Initialize MonoSingleton.
  // -
  private void Awake() {
    // Set components.
    myCollider = GetComponentInChildren<Collider>();
    // Its materials array holds the per-player slots that SetStartTile replaces.
    myRenderer = GetComponentInChildren<Renderer>();

    // Set cell material.
    cellMaterial = Resources.Load("Material/Cell") as Material;

    // Create mesh.
    GenerateIcosahedron();
    // Two rounds of four-way splitting take 20 → 80 → 320 triangles and 12 → 42 → 162 vertices,
    // giving 162 cells. The twelve original corners touch five triangles, so their cells are
    // five-sided; all other cells are six-sided.
    SubdivideIcosahedron(2, true);
    // Reads the final icoIndices and must finish before the cell pass, which walks face
    // neighbours.
    CreateIcoFacesAndResolveNeighbors();
    CreateGeoCellsAndResolveNeighbors();
  }

  // -
  // Generate icosahedron.
  // -
  private void GenerateIcosahedron() {
    // Each corner is normalized onto the unit sphere, as every later split point is too.
    icoVertices = new List<Vector3>();
    icoVertices.Add(new Vector3(kGoldenRatio, 1f, 0f).normalized);
    icoVertices.Add(new Vector3(-kGoldenRatio, 1f, 0f).normalized);
    icoVertices.Add(new Vector3(-kGoldenRatio, -1f, 0f).normalized);
    icoVertices.Add(new Vector3(kGoldenRatio, -1f, 0f).normalized);
    icoVertices.Add(new Vector3(0f, kGoldenRatio, 1f).normalized);
    icoVertices.Add(new Vector3(0f, -kGoldenRatio, 1f).normalized);
    icoVertices.Add(new Vector3(0f, -kGoldenRatio, -1f).normalized);
    icoVertices.Add(new Vector3(0f, kGoldenRatio, -1f).normalized);
    icoVertices.Add(new Vector3(1f, 0f, kGoldenRatio).normalized);
    icoVertices.Add(new Vector3(1f, 0f, -kGoldenRatio).normalized);
    icoVertices.Add(new Vector3(-1f, 0f, -kGoldenRatio).normalized);
    icoVertices.Add(new Vector3(-1f, 0f, kGoldenRatio).normalized);
    // Twenty triangles, all wound the same way. The neighbour searches match each edge against its
    // reverse in the adjacent face, so that shared winding must be kept.
    icoIndices = new List<int>();
    icoIndices.Add(0);
    icoIndices.Add(3);
    icoIndices.Add(9);
    icoIndices.Add(0);
    icoIndices.Add(9);
    icoIndices.Add(7);
    icoIndices.Add(0);
    icoIndices.Add(7);
    icoIndices.Add(4);
    icoIndices.Add(0);
    icoIndices.Add(4);
    icoIndices.Add(8);
    icoIndices.Add(0);
    icoIndices.Add(8);
    icoIndices.Add(3);
    icoIndices.Add(2);
    icoIndices.Add(1);
    icoIndices.Add(10);
    icoIndices.Add(2);
    icoIndices.Add(10);
    icoIndices.Add(6);
    icoIndices.Add(2);
    icoIndices.Add(6);
    icoIndices.Add(5);
    icoIndices.Add(2);
    icoIndices.Add(5);
    icoIndices.Add(11);
    icoIndices.Add(2);
    icoIndices.Add(11);
    icoIndices.Add(1);
    icoIndices.Add(9);
    icoIndices.Add(3);
    icoIndices.Add(6);
    icoIndices.Add(3);
    icoIndices.Add(5);
    icoIndices.Add(6);
    icoIndices.Add(3);
    icoIndices.Add(8);
    icoIndices.Add(5);
    icoIndices.Add(8);
    icoIndices.Add(11);
    icoIndices.Add(5);
    icoIndices.Add(8);
    icoIndices.Add(4);
    icoIndices.Add(11);
    icoIndices.Add(4);
    icoIndices.Add(1);
    icoIndices.Add(11);
    icoIndices.Add(4);
    icoIndices.Add(7);
    icoIndices.Add(1);
    icoIndices.Add(7);
    icoIndices.Add(10);
    icoIndices.Add(1);
    icoIndices.Add(7);
    icoIndices.Add(9);
    icoIndices.Add(10);
    icoIndices.Add(9);
    icoIndices.Add(6);
    icoIndices.Add(10);
  }

  // -
  // Subdivide icosahedron.
  // -
  private void SubdivideIcosahedron(int level, bool midpoint) {
    int index;

    // Each round splits every current triangle. curFaceCount is read before appending, so
    // triangles added in this round are not split again until the next one.
    for(int l = 0; l < level; l++) {
      icoIndexCache = new Dictionary<int, int>();
      int curFaceCount = icoIndices.Count / 3;

      // Three-way edge split: each triangle becomes nine, with one new centre vertex per triangle
      // and two points per edge shared through the cache.
      if(midpoint == false) {
       // Each edge gets two new vertices and each face a center vertex.
       for(int i = 0; i < curFaceCount; i++) {
          int a = icoIndices[(i * 3) + 0];
          int b = icoIndices[(i * 3) + 1];
          int c = icoIndices[(i * 3) + 2];

          int vab1 = GetOneThirdPointIndex(icoIndexCache, a, b);
          int vab2 = GetTwoThirdPointIndex(icoIndexCache, a, b);
          int vbc1 = GetOneThirdPointIndex(icoIndexCache, b, c);
          int vbc2 = GetTwoThirdPointIndex(icoIndexCache, b, c);
          int vca1 = GetOneThirdPointIndex(icoIndexCache, c, a);
          int vca2 = GetTwoThirdPointIndex(icoIndexCache, c, a);

          // The centre vertex is appended after the six edge points, so its index is the list
          // length at this moment.
          index = icoVertices.Count;
          Vector3 va = icoVertices[a];
          Vector3 vb = icoVertices[b];
          Vector3 vc = icoVertices[c];
          icoVertices.Add(((va + vb + vc)).normalized);

          // Slot i gets the corner triangle at a and the other eight are appended, leaving nine
          // triangles per original one.
          icoIndices[(i * 3) + 0] = a;
          icoIndices[(i * 3) + 1] = vab1;
          icoIndices[(i * 3) + 2] = vca2;

          icoIndices.Add(vca2);
          icoIndices.Add(index);
          icoIndices.Add(vca1);

          icoIndices.Add(vab1);
          icoIndices.Add(vab2);
          icoIndices.Add(index);

          icoIndices.Add(vca1);
          icoIndices.Add(vbc2);
          icoIndices.Add(c);

          icoIndices.Add(index);
          icoIndices.Add(vbc1);
          icoIndices.Add(vbc2);

          icoIndices.Add(vab2);
          icoIndices.Add(b);
          icoIndices.Add(vbc1);

          icoIndices.Add(vca2);
          icoIndices.Add(vab1);
          icoIndices.Add(index);

          icoIndices.Add(vca1);
          icoIndices.Add(index);
          icoIndices.Add(vbc2);

          icoIndices.Add(index);
          icoIndices.Add(vab2);
          icoIndices.Add(vbc1);
        }
      }

      // Midpoint split: (a, b, c) becomes (a, ab, ca), (ab, b, bc), (ca, bc, c) and the middle
      // (ab, bc, ca), all with the parent's winding.
      if(midpoint == true) {
        for(int i = 0; i < curFaceCount; i++) {
          int a = icoIndices[(i * 3) + 0];
          int b = icoIndices[(i * 3) + 1];
          int c = icoIndices[(i * 3) + 2];

          int ab = GetMidPointIndex(icoIndexCache, a, b);
          int bc = GetMidPointIndex(icoIndexCache, b, c);
          int ca = GetMidPointIndex(icoIndexCache, c, a);

          // Slot i was read before being overwritten, and later slots are still untouched, so the
          // loop keeps reading original triangles.
          icoIndices[(i * 3) + 0] = a;
          icoIndices[(i * 3) + 1] = ab;
          icoIndices[(i * 3) + 2] = ca;

          icoIndices.Add(ab);
          icoIndices.Add(b);
          icoIndices.Add(bc);

          icoIndices.Add(ca);
          icoIndices.Add(bc);
          icoIndices.Add(c);

          icoIndices.Add(ab);
          icoIndices.Add(bc);
          icoIndices.Add(ca);
        }
      }
    }
  }

  // Caches split point index and makes sure points are shared between faces.
  //
  // To create a new split point this collects the two index values pack
  // them in an int and uses that as a key into the passed in dictionary.
  //
  // If the key exists returns the point index value and if not,
  // a new point is created and added to the cache and the vertices list.
  private int GetMidPointIndex(Dictionary<int, int> icoIndexCache, int a, int b) {
    // The smaller index goes in the high half, so (a, b) and (b, a) give one key and both faces on
    // an edge share its midpoint. Example: a = 3, b = 9 gives 3·65536 + 9 = 196617 in either
    // order. Keys stay distinct while indices are below 65536.
    int key = (a < b) ? ((a << 16) | b) : ((b << 16) | a);

    int index;
    if(icoIndexCache.ContainsKey(key)) {
      index = icoIndexCache[key];

    } else {
      Vector3 aV = icoVertices[a];
      Vector3 bV = icoVertices[b];
      // The plain midpoint lies inside the sphere; normalizing stores it at radius 1.
      Vector3 middle = (aV + bV) * 0.5f;

      index = icoVertices.Count;
      icoVertices.Add(middle.normalized);

      icoIndexCache.Add(key, index);
    }

    return index;
  }

  // Caches split point index and makes sure points are shared between faces.
  //
  // To create a new split point this collects the two index values pack
  // them in an int and uses that as a key into the passed in dictionary.
  //
  // If the key exists returns the point index value and if not,
  // a new point is created and added to the cache and the vertices list.
  private int GetOneThirdPointIndex(Dictionary<int, int> icoIndexCache, int a, int b) {
    // Ordered key with a high and b low. The neighbour face walks this edge as (b, a), and its
    // two-third call builds (a << 16) | b, which is this same entry. A point 0.6666 of the way
    // from b is about 0.3333 from a, so the reused vertex matches up to rounding.
    int key = (a << 16) | b;

    int index;
    if(icoIndexCache.ContainsKey(key)) {
      index = icoIndexCache[key];

    } else {
      Vector3 aV = icoVertices[a];
      Vector3 bV = icoVertices[b];
      Vector3 thirdOne = aV + (bV - aV) * 0.3333f;

      index = icoVertices.Count;
      icoVertices.Add(thirdOne.normalized);

      icoIndexCache.Add(key, index);
    }

    return index;
  }

  // Caches split point index and makes sure points are shared between faces.
  //
  // To create a new split point this collects the two index values pack
  // them in an int and uses that as a key into the passed in dictionary.
  //
  // If the key exists returns the point index value and if not,
  // a new point is created and added to the cache and the vertices list.
  private int GetTwoThirdPointIndex(Dictionary<int, int> icoIndexCache, int a, int b) {
    // The pair is reversed, so this key differs from the one-third key of (a, b) on the same face
    // and equals the one-third key the neighbour builds for (b, a).
    int key = (b << 16) | a;

    int index;
    if(icoIndexCache.ContainsKey(key)) {
      index = icoIndexCache[key];

    } else {
      Vector3 aV = icoVertices[a];
      Vector3 bV = icoVertices[b];
      Vector3 thirdTwo = aV + (bV - aV) * 0.6666f;

      index = icoVertices.Count;
      icoVertices.Add(thirdTwo.normalized);

      icoIndexCache.Add(key, index);
    }

    return index;
  }

  // -
  // Generate icosaFaces & resolve icosa neighbors.
  // -
  private void CreateIcoFacesAndResolveNeighbors() {
    int faceCount = icoIndices.Count / 3;

    // Faces are numbered in icoIndices order, so face f is triangle f of the mesh.
    icoFaces = new List<Face>(faceCount);
    int i = 0;
    for(int f = 0; f < faceCount; f++) {
      Face newFace = new Face();
      newFace.va = icoIndices[i++];
      newFace.vb = icoIndices[i++];
      newFace.vc = icoIndices[i++];
      Vector3 a = icoVertices[newFace.va];
      Vector3 b = icoVertices[newFace.vb];
      Vector3 c = icoVertices[newFace.vc];
      newFace.center = ((a + b + c)).normalized;
      icoFaces.Add(newFace);
    }

    // Second pass, because a neighbour can only be found once every face exists.
    for(int f = 0; f < faceCount; f++) {
      // GetFaceNeighborFromInternalIndex relies on this pairing: internal index 0 → na, 1 → nb, 2
      // → nc, each the edge leaving that vertex.
      icoFaces[f].na = FindIcoFaceNeighbor(icoFaces[f].va, icoFaces[f].vb);
      icoFaces[f].nb = FindIcoFaceNeighbor(icoFaces[f].vb, icoFaces[f].vc);
      icoFaces[f].nc = FindIcoFaceNeighbor(icoFaces[f].vc, icoFaces[f].va);
    }
  }

  // -
  // Helper Find icosaFace neighbors.
  // -
  private int FindIcoFaceNeighbor(int v0, int v1) {
    int faceCount = icoFaces.Count;
    for(int f = 0; f < faceCount; f++) {
      // A neighbour holds the shared edge in reverse order. The three tests look for v1→v0 as
      // vc→va, va→vb or vb→vc of face f, so the asking face never matches itself. Each call scans
      // all faces.
      if((v0 == icoFaces[f].va) && (v1 == icoFaces[f].vc) ||
         (v0 == icoFaces[f].vb) && (v1 == icoFaces[f].va) ||
         (v0 == icoFaces[f].vc) && (v1 == icoFaces[f].vb)) {
        return f;
      }
    }

    return -1;
  } 

  // -
  // Generate geodesic cells & resolve geodesic cell neighbors.
  // -
  private void CreateGeoCellsAndResolveNeighbors() {
    geoCells = new List<Cell>();
    // One cell per vertex. Starting from any face holding the vertex, the loop crosses the edge
    // that leaves the vertex and repeats until it is back at the start. This collects the
    // surrounding faces in order, and their centres are the cell's corners. There are five around
    // an original corner and six elsewhere, which fits v's six slots.
    for(int vertIndex = 0; vertIndex < icoVertices.Count; vertIndex++) {
      int f = FindFirstFaceWithVert(vertIndex);
      int fv = GetFaceInternalIndexFromVert(f, vertIndex);
      Cell newCell = new Cell();
      newCell.v = new int[6];
      newCell.v[newCell.sides++] = f;
      newCell.center = icoFaces[f].center;
      int fn = GetFaceNeighborFromInternalIndex(f, fv);
      while(fn != f) {
        newCell.v[newCell.sides++] = fn;
        newCell.center += icoFaces[fn].center;
        // The vertex's internal index is looked up again in each new face, so the next edge
        // crossed also starts at this vertex.
        fn = GetFaceNeighborFromInternalIndex(fn, GetFaceInternalIndexFromVert(fn, vertIndex));
      }
      // Average of the corner points without normalizing, so the centre sits slightly inside the
      // unit sphere.
      newCell.center /= newCell.sides;
      // Unit vector from the centre toward corner 0.
      newCell.direction = (icoFaces[newCell.v[0]].center - newCell.center).normalized;
      // id equals the list index, which is how all other methods address cells.
      newCell.id = geoCells.Count;
      // Defaults are no owner, walkable, empty and water; land is marked after the loop.
      newCell.playerID = -1;
      newCell.walkable = true;
      newCell.empty = true;
      newCell.water = true;
      newCell.tile = CreateCellTileObject(newCell);
      newCell.highlight = CreateCellHighlightObject(newCell);
      geoCells.Add(newCell);
    }

    // Mark the hard coded land tiles.
    foreach(int land in kLandTiles) {
      // kLandTiles is a field initializer, so it is filled before Awake even though it is declared
      // at the end. Repeated ids just clear the flag again.
      geoCells[land].water = false;
    }

    // Runs once all cells exist. n[j] is the cell across the border from corner v[j] to v[j + 1],
    // with the last corner wrapping to v[0]. Five-sided cells leave n[5] at 0, so callers loop
    // only up to sides.
    for(int i = 0; i < geoCells.Count; i++) {
      int iLength = geoCells[i].sides;
      geoCells[i].n = new int[6];
      for(int j = 0; j < iLength; j++) {
        geoCells[i].n[j] = FindGeoCellNeighbor(geoCells[i].v[j], geoCells[i].v[(j + 1) % iLength]);
      }
    } 
  }

  // -
  // Helper Find geodesic cell neighbors.
  // -
  private int FindGeoCellNeighbor(int v0, int v1) {
    int cellCount = geoCells.Count;
    for(int c = 0; c < cellCount; c++) {
      int curVertCount = geoCells[c].sides;
      for(int v = 0; v < curVertCount; v++) {
        // Adjacent cells share two consecutive corners in opposite order, so the test looks for v1
        // followed by v0. The asking cell holds them as v0 then v1 and is never returned.
        if(v0 == geoCells[c].v[(v + 1) % curVertCount] && v1 == geoCells[c].v[v]) {
          return c;
        }
      }
    }
    
    return -1;
  }

  // -
  // Helper function to find a icosaFace that contains a given vert.
  // -
  private int FindFirstFaceWithVert(int v) {
    // Returns the lowest-numbered face holding v, or -1.
    int faceCount = icoFaces.Count;
    for(int f = 0; f < faceCount; f++) {
      if(icoFaces[f].va == v ||
         icoFaces[f].vb == v ||
         icoFaces[f].vc == v) {
        return f;
      }
    }
    return -1;
  }

  // -
  // Helper function to find the index of a vert given a face.
  // -
  private int GetFaceInternalIndexFromVert(int f, int v) {
    // Assumes v is in face f: any value that is neither va nor vb is reported as 2.
    if(icoFaces[f].va == v) { return 0; }
    if(icoFaces[f].vb == v) { return 1; }
    else { return 2;  }
  }

  // -
  // Helper function to find the vert given a face and internal index.
  // -
  private int GetFaceVertFromInternalIndex(int f, int i) {
    // Inverse of GetFaceInternalIndexFromVert: 0 → va, 1 → vb, any other value → vc.
    if(i == 0) { return icoFaces[f].va; }
    if(i == 1) { return icoFaces[f].vb; }
    else { return icoFaces[f].vc; }
  }

  // -
  // Helper function to find the neighbor face given a face and internal index.
  // -
  private int GetFaceNeighborFromInternalIndex(int f, int i) {
    // Values 3–5 wrap once to 0–2. Example: 4 gives nb; larger values fall through to nc.
    int wrappedI = i;
    if(wrappedI >= 3) { wrappedI -= 3; }
    if(wrappedI == 0) { return icoFaces[f].na; }
    if(wrappedI == 1) { return icoFaces[f].nb; }
    else { return icoFaces[f].nc; }
  }

  // -
  // Helper function for debug.
  // -
  private Mesh CreateIcoMesh() {
    // The whole subdivided triangle mesh, for inspection.
    Mesh mesh = new Mesh();
    mesh.vertices = icoVertices.ToArray();
    mesh.triangles = icoIndices.ToArray();
    mesh.RecalculateNormals();
    return mesh;
  }

  // -
  // Helper function for debug.
  // -
  private Mesh CreateGeoMesh() {
    // Vertex f is the centre of face f, so cell.v entries serve directly as vertex indices.
    geoVertices = new List<Vector3>();
    for(int f = 0; f < icoFaces.Count; f++) {
      geoVertices.Add(icoFaces[f].center);
    }

    geoIndices = new List<int>();
    foreach(Cell cell in geoCells) {
      // Fan from corner 0 over the other corners in reverse order. A hexagon gives corner
      // positions (0,5,4), (0,4,3), (0,3,2), (0,2,1), which is sides − 2 triangles.
      int b = cell.sides - 1;
      int c = cell.sides - 2;
      for(int i = 0; i < cell.sides - 2; i++) {
        geoIndices.Add(cell.v[0]);
        geoIndices.Add(cell.v[b--]);
        geoIndices.Add(cell.v[c--]);
      }
    }

    Mesh mesh = new Mesh();
    mesh.vertices = geoVertices.ToArray();
    mesh.triangles = geoIndices.ToArray();
    mesh.RecalculateNormals();
    return mesh;
  }

  // -
  // Helper function to construct a cell.
  // -
  private GameObject CreateCellTileObject(Cell newCell) {
    // Built once per cell. The renderer starts off and is switched on by the highlight methods.
    GameObject newGo = new GameObject("Cell_" + newCell.id.ToString());

    newGo.transform.parent = transform;
    // Position and corner offsets are both scaled by kTileMagicScale, so with an untransformed
    // planet a corner at a unit face centre ends at radius 0.9925.
    newGo.transform.position = newCell.center * kTileMagicScale;

    MeshFilter filter = newGo.AddComponent<MeshFilter>();
    MeshRenderer renderer = newGo.AddComponent<MeshRenderer>();
    renderer.material = cellMaterial;
    renderer.enabled = false;

    Mesh newMesh = new Mesh();

    Vector3[] newVertices = new Vector3[newCell.sides];
    Vector2[] newUV = new Vector2[newCell.sides];
    int[] newIndices = new int[(newCell.sides - 2) * 3];

    // The angle step. For a hexagon 2π / 6 ≈ 1.047 rad, so UVs sit evenly
    // on a circle centered at (0.5, 0.5).
    float angleStep = (Mathf.PI + Mathf.PI) / newCell.sides;
    float angle = 0f;
    for(int i = 0; i < newVertices.Length; i++) {
      // Offsets from the cell centre; the object's position carries the place on the sphere.
      newVertices[i] = (icoFaces[newCell.v[i]].center - newCell.center) * kTileMagicScale;
      // Angle 0 puts corner 0 at UV (0.5, 1), and the angle advances one step per corner; a
      // pentagon steps 2π/5 ≈ 1.257 rad.
      float x = (Mathf.Sin(angle) + 1f) * 0.5f;
      float y = (Mathf.Cos(angle) + 1f) * 0.5f;
      angle += angleStep;
      newUV[i] = new Vector2(x, y);
    }

    // Same reversed fan as CreateGeoMesh but with local indices: 12 indices for a hexagon, 9 for a
    // pentagon.
    int c = newCell.sides - 1;
    int d = newCell.sides - 2;
    for(int i = 0; i < newCell.sides - 2; i++) {
      newIndices[i * 3 + 0] = 0;
      newIndices[i * 3 + 1] = c--;
      newIndices[i * 3 + 2] = d--;
    }

    newMesh.vertices = newVertices;
    newMesh.uv = newUV;
    newMesh.triangles = newIndices;
    newMesh.RecalculateNormals();
    newMesh.RecalculateBounds();

    filter.mesh = newMesh;

    // Trigger collider on the same mesh; GetCell(Ray) raycasts against it directly.
    MeshCollider newMC = newGo.AddComponent<MeshCollider>();
    newMC.sharedMesh = newMesh;
    newMC.isTrigger = true;

    return newGo;
  }

  // -
  // Helper function to construct a highlight.
  // -
  public GameObject CreateCellHighlightObject(Cell newCell) {
    // The material stays null until HighlightPlayer or HighlightPath assigns one.
    GameObject newGo = new GameObject("Highlight_" + newCell.id.ToString());

    newGo.transform.parent = transform;
    newGo.transform.position = newCell.center * kTileMagicScale;

    MeshFilter filter = newGo.AddComponent<MeshFilter>();
    MeshRenderer renderer = newGo.AddComponent<MeshRenderer>();
    renderer.material = null;
    renderer.enabled = false;

    Mesh newMesh = new Mesh();

    // Three rings of sides vertices: ring 0 all at the cell centre, ring 1 at 90% of each corner
    // offset, ring 2 at the corner. A hexagon has 18 vertices and 54 indices.
    Vector3[] newVertices = new Vector3[newCell.sides * 3];
    Vector2[] newUV = new Vector2[newCell.sides * 3];
    int[] newIndices = new int[newCell.sides * 3 * 3];

    for(int i = 0; i < newVertices.Length; i++) {
      if(i < newCell.sides) {
        newVertices[i] = new Vector3(0f, 0f, 0f);
        // V marks the ring: 0.01 at the centre, 0.5 on the inner ring and 0.99 on the edge, so a
        // texture read along V can shade the border band apart from the interior.
        newUV[i] = new Vector2(0f, 0.01f);

      } else if(i < newCell.sides * 2) {
        // i % sides maps a ring slot back to its corner; for a hexagon, i = 8 is corner 2.
        newVertices[i] = (icoFaces[newCell.v[i % newCell.sides]].center - newCell.center) * 0.9f;
        newUV[i] = new Vector2(0f, 0.5f);

      } else {
        newVertices[i] = (icoFaces[newCell.v[i % newCell.sides]].center - newCell.center);
        newUV[i] = new Vector2(0f, 0.99f);

      }
      newVertices[i] *= kTileMagicScale;
    }

    int index = 0;

    // Ring k, corner i is vertex i + k·sides. Each side adds one triangle from the centre to the
    // inner ring and two filling the band between the inner and outer rings, nine indices in all.
    for(int i = 0; i < newCell.sides; i++) {
      newIndices[index++] = i;
      newIndices[index++] = ((i + 1) % newCell.sides) + newCell.sides;
      newIndices[index++] = i + newCell.sides;

      newIndices[index++] = i + newCell.sides;
      newIndices[index++] = ((i + 1) % newCell.sides) + newCell.sides + newCell.sides;
      newIndices[index++] = i + newCell.sides + newCell.sides;

      newIndices[index++] = i + newCell.sides;
      newIndices[index++] = ((i + 1) % newCell.sides) + newCell.sides;
      newIndices[index++] = ((i + 1) % newCell.sides) + newCell.sides + newCell.sides;
    }

    newMesh.vertices = newVertices;
    newMesh.uv = newUV;
    newMesh.triangles = newIndices;
    newMesh.RecalculateNormals();
    newMesh.RecalculateBounds();

    filter.mesh = newMesh;

    return newGo;
  }

  // -
  // Get a cell from the specified ray.
  // -
  public Cell GetCell(Ray ray) {
    Cell cell = null;
    RaycastHit hit;
    int cellCount = geoCells.Count;

    // Tests each tile collider in id order up to 100 units and returns the first hit, which need
    // not be the nearest along the ray. The result is null if nothing is hit.
    for(int i = 0; i < cellCount; i++) {
      if(geoCells[i].tile.collider.Raycast(ray, out hit, 100f)) {
        cell = geoCells[i];
        break;
      }
    }

    return cell;
  }

  // -
  // Helper function to get a cell with specified id.
  // -
  public Cell GetCell(int cellIndex) {
    Cell cell = null;

    // -1 means no cell and yields null; any other value must be a valid index.
    if(cellIndex != -1) {
      cell = geoCells[cellIndex];
    }

    return cell;
  }

  // -
  // Helper function to get a random walkable empty neighbor cell.
  // -
  public Cell GetRandomWalkableEmptyNeighbor(int cellIndex) {
    return GetRandomWalkableEmptyNeighbor(cellIndex, 1);
  }

  // -
  // Helper function to get a random walkable empty neighbor cell.
  // -
  public Cell GetRandomWalkableEmptyNeighbor(int cellIndex, int maxDistance) {
    // Breadth-first walk from cellIndex. walk[c] is the step count to c, next is the queue and
    // done is the visit order, with the start always at done[0]. A neighbour is queued only if
    // walkable, empty, unowned and within maxDistance steps. The start's own flags are not
    // checked.
    LinkedList<int> next = new LinkedList<int>();
    List<int> done = new List<int>();
    List<int> walk = new List<int>(geoCells.Count);
    for(int i = 0; i < geoCells.Count; i++) { walk.Add(0); }
    next.AddLast(cellIndex);

    while(next.Count > 0) {
      int c = next.First.Value;
      next.RemoveFirst();
      for(int neighbors = 0; neighbors < geoCells[c].sides; neighbors++) {
        int neighbor = geoCells[c].n[neighbors];
        // The Contains calls scan their lists linearly, so the cost grows with the number of
        // reachable cells.
        if(next.Contains(neighbor) == false &&
           done.Contains(neighbor) == false &&
           geoCells[neighbor].walkable &&
           geoCells[neighbor].empty &&
           geoCells[neighbor].playerID == -1 &&
           (walk[c] + 1 <= maxDistance)) {
          next.AddLast(neighbor);
          // Example: with maxDistance 2 and a free six-sided start, six cells are queued at 1
          // step, then their free neighbours at 2. Cells at 2 queue nothing, since 2 + 1 > 2.
          walk[neighbor] = (walk[c]+1);
        }
      }
      done.Add(c);
    }

    // The lower bound of 1 skips done[0], which is the start cell itself. If no neighbour
    // qualifies, done holds only the start, Range(1, 1) returns 1, and null is returned.
    int newTile = UnityEngine.Random.Range(1, done.Count);
    return newTile < done.Count ? geoCells[done[newTile]] : null;
  }

  // -
  // Helper function to get a good treasure cell.
  // -
  public Cell GetGood4TreasureLandCell(bool isLand) {

    // A cell stays true only if no player, hideout or treasure is within two steps.
    List<bool> clearToPlaceTreasure = new List<bool>(geoCells.Count);
    for(int i = 0; i < geoCells.Count; i++) { clearToPlaceTreasure.Add(true); }

    foreach(Player player in GamePlayManager.Instance.Players) {
      Cell playerCell = geoCells[player.CellID];
      // Marking every neighbour of every neighbour covers the source itself, its ring and the ring
      // beyond, since the source is a neighbour of each of its neighbours.
      for(int neighborA = 0; neighborA < playerCell.sides; neighborA++) {
        Cell cellA = geoCells[playerCell.n[neighborA]];
        for(int neighborB = 0; neighborB < cellA.sides; neighborB++) {
          clearToPlaceTreasure[cellA.n[neighborB]] = false;
        }
      }
    }

    foreach(int hideout in GameSettings.Instance.HideoutLocations) {
      Cell hideoutCell = geoCells[hideout];
      for(int neighborA = 0; neighborA < hideoutCell.sides; neighborA++) {
        Cell cellA = geoCells[hideoutCell.n[neighborA]];
        for(int neighborB = 0; neighborB < cellA.sides; neighborB++) {
          clearToPlaceTreasure[cellA.n[neighborB]] = false;
        }
      }
    }

    foreach(Treasure treasure in GamePlayManager.Instance.Treasures) {
      Cell treasureCell = geoCells[treasure.CellID];
      for(int neighborA = 0; neighborA < treasureCell.sides; neighborA++) {
        Cell cellA = geoCells[treasureCell.n[neighborA]];
        for(int neighborB = 0; neighborB < cellA.sides; neighborB++) {
          clearToPlaceTreasure[cellA.n[neighborB]] = false;
        }
      }
    }

    List<int> goodTreasureCells = new List<int>(geoCells.Count);
    for(int i = 0; i < geoCells.Count; i++) {
      if(clearToPlaceTreasure[i]) {
        // A candidate must only match isLand against its water flag; walkable and empty are not
        // checked here.
        if((isLand && !geoCells[i].water) || (!isLand && geoCells[i].water)) {
          goodTreasureCells.Add(i);
        }
      }
    }

    Cell returnCell = null;
    if(goodTreasureCells.Count > 0) {
      int newTile = UnityEngine.Random.Range(0, goodTreasureCells.Count);
      returnCell = geoCells[goodTreasureCells[newTile]];
    } else {
      // Fallback when every cell of the wanted kind is blocked: any empty walkable cell of that
      // kind, with no spacing rule.
      returnCell = isLand ? GetRandomLandEmptyCell() : GetRandomWaterEmptyCell();
    }

    return returnCell;
  }

  // -
  // Helper function to get a random walkable cell.
  // -
  public Cell GetRandomWalkableCell() {
    // Draws uniformly until a cell passes, so it returns only if at least one cell qualifies. The
    // expected number of draws is the cell count over the qualifying count, e.g. 162 / 54 = 3.
    int randomCell = -1;
    while(randomCell == -1) {
      int newTile = UnityEngine.Random.Range(0, geoCells.Count);
      if(geoCells[newTile].walkable) { randomCell = newTile; }
    }
    return geoCells[randomCell];
  }

  // -
  // Helper function to get a random walkable empty cell.
  // -
  public Cell GetRandomWalkableEmptyCell() {
    // Same draw loop, also requiring empty.
    int randomCell = -1;
    while(randomCell == -1) {
      int newTile = UnityEngine.Random.Range(0, geoCells.Count);
      if(geoCells[newTile].walkable && geoCells[newTile].empty) { randomCell = newTile; }
    }
    return geoCells[randomCell];
  }

  // -
  // Helper function to get a random walkable empty land cell.
  // -
  public Cell GetRandomLandEmptyCell() {
    // Same draw loop, requiring walkable, empty and not water.
    int randomCell = -1;
    while(randomCell == -1) {
      int newTile = UnityEngine.Random.Range(0, geoCells.Count);
      if(geoCells[newTile].walkable && geoCells[newTile].empty && !geoCells[newTile].water) { randomCell = newTile; }
    }
    return geoCells[randomCell];
  }

  // -
  // Helper function to get a random walkable empty water cell.
  // -
  public Cell GetRandomWaterEmptyCell() {
    // Same draw loop, requiring walkable, empty and water.
    int randomCell = -1;
    while(randomCell == -1) {
      int newTile = UnityEngine.Random.Range(0, geoCells.Count);
      if(geoCells[newTile].walkable && geoCells[newTile].empty && geoCells[newTile].water) { randomCell = newTile; }
    }
    return geoCells[randomCell];
  }

  // -
  // Helper function to get if a cell is a neighbor of another.
  // -
  public bool IsNeighbor(int cellIndex, int neighborIndex) {
    // Either index being -1 gives false. Only the first sides entries are read, so the unused n[5]
    // of a pentagon, which holds 0, never matches cell 0.
    if(cellIndex != -1 && neighborIndex != -1) {
      for(int nI = 0; nI < geoCells[cellIndex].sides; nI++) {
        if(geoCells[cellIndex].n[nI] == neighborIndex) {
          return true;
        }
      }
    }
    return false;
  }

  // -
  // Helper function to get if a cell is land.
  // -
  public bool IsLand(int cellIndex) {
    // -1 counts as land; any other index gives the inverse of its water flag.
    if(cellIndex != -1 && geoCells[cellIndex].water) {
      return false;
    }
    return true;
  }

  // -
  // Helper function to clear all highlights.
  // -
  public void ClearHighlight() {
    for(int i = 0; i < highlightedCells.Count; i++) {
      // Both renderers are switched off whichever one was on, so repeated entries are harmless.
      geoCells[highlightedCells[i]].tile.renderer.enabled = false;
      geoCells[highlightedCells[i]].highlight.renderer.enabled = false;
    }
    highlightedCells.Clear();
  }

  // -
  // Helper function to show highlight of another player.
  // -
  public void HighlightPlayer(int player) {
    int cellIndex = GamePlayManager.Instance.Players[player].CellID;
    Cell cell = geoCells[cellIndex];
    // Skips cells with a playerID set, which SetStartTile does for hideouts.
    if(cell.playerID == -1) {
      cell.highlight.renderer.enabled = true;
      cell.highlight.renderer.material = GameSettings.Instance.Characters[GamePlayManager.Instance.Players[player].AvatarID].tileHighlight;
      highlightedCells.Add(cellIndex);
    }
  }

  // -
  // Helper function to show neighbors as highlighted.
  // -
  public void HighlightNeighbor(int cellIndex) {
    if(cellIndex != -1) {
      Cell cell = geoCells[cellIndex];

      for(int neighborIndex = 0; neighborIndex < cell.sides; neighborIndex++) {
        Cell cn = geoCells[cell.n[neighborIndex]];
        // Walkable neighbours get a half-transparent white tile and blocked ones a red tile. The
        // current player's own cell is left unchanged. Renderer.material gives each tile its own
        // material instance, so the colour change does not reach other tiles.
        if(cn.walkable == true) {
          cn.tile.renderer.enabled = true;
          cn.tile.renderer.material.color = new Color(1f, 1f, 1f, 0.5f);
          highlightedCells.Add(cell.n[neighborIndex]);
        } else if(cn.id != GamePlayManager.Instance.GetCurrentPlayer().CellID) {
          cn.tile.renderer.enabled = true;
          cn.tile.renderer.material.color = new Color(1f, 0f, 0f, 0.5f);
          highlightedCells.Add(cell.n[neighborIndex]);
        }
      }
    }
  }

  // -
  // Helper function to show path as highlighted.
  // -
  public void HighlightPath(List<int> path) {
    // Starts at 1 because FindPath puts the start cell at path[0].
    for(int pathIndex = 1; pathIndex < path.Count; pathIndex++) {
      geoCells[path[pathIndex]].highlight.renderer.enabled = true;
      geoCells[path[pathIndex]].highlight.renderer.material = GameSettings.Instance.Characters[GamePlayManager.Instance.GetCurrentPlayer().AvatarID].tileHighlight;
      highlightedCells.Add(path[pathIndex]);
    }
  }

  // -
  // Helper function to set a player's start tile.
  // -
  public void SetStartTile(int playerID, Material material) {
    // Renderer.materials returns a copy, so the array is edited and assigned back. Slot playerID +
    // 1 is used and slot 0 is left alone, so the renderer needs at least playerID + 2 materials.
    Material[] mats = myRenderer.materials;
    mats[playerID + 1] = material;
    myRenderer.materials = mats;
    // Marks the player's hideout cell as owned, which excludes it from
    // GetRandomWalkableEmptyNeighbor and HighlightPlayer.
    geoCells[GameSettings.Instance.HideoutLocations[playerID]].playerID = playerID;
  }

  // -
  // Helper set cell walkable.
  // -
  public void SetCellWalkable(int cellIndex, bool walkable) {
    // -1 is ignored.
    if(cellIndex != -1) {
      geoCells[cellIndex].walkable = walkable;
    }
  }

  // -
  // Helper set cell empty.
  // -
  public void SetCellEmpty(int cellIndex, bool empty) {
    // -1 is ignored.
    if(cellIndex != -1) {
      geoCells[cellIndex].empty = empty;
    }
  }

  // -
  // Simple and efficient path solver.
  // -
  public List<int> FindPath(int start, int end, int maxDistance) {
    // Iteration cap. For maxDistance d it is 1 + 6 + 12 + … + 6d = 1 + 3d(d + 1), the count of
    // cells within d steps on a flat hexagon grid; d = 2 gives 19. A d of zero or less uses 1000,
    // more than the 162 cells Awake builds.
    int maxIterations = 1;
    if(maxDistance > 0) {
      for(int i = 1; i <= maxDistance; i++) {
        maxIterations += (i * 6);
      }
    }else{
      maxIterations = 1000;
    }

    LinkedList<int> next = new LinkedList<int>();
    LinkedList<int> done = new LinkedList<int>();
    List<int> prev = new List<int>(geoCells.Count);
    for(int i = 0; i < geoCells.Count; i++) { prev.Add(-1); }
    bool pathFound = false;
    int iteration = 0;

    next.AddLast(start);
    // Breadth-first search that dequeues one cell per iteration and queues neighbours whatever
    // their walkable, empty or water flags. prev records which cell first queued each one, so
    // following it back gives a fewest-steps path.
    while(!pathFound && next.Count > 0 && iteration < maxIterations) {
      int current = next.First.Value;
      next.RemoveFirst();

      if(current == end) {
        pathFound = true;
      } else {
        for(int n = 0; n < geoCells[current].sides; n++) {
          int neighbor = geoCells[current].n[n];
          if(!next.Contains(neighbor) && !done.Contains(neighbor)) {
            next.AddLast(neighbor);
            prev[neighbor] = current;
          }
        }
      }

      iteration++;
      // Visited cells are never queued again, and start keeps prev -1, which ends the walk back.
      done.AddLast(current);
    }

    List<int> path = null;
    if(pathFound) {
      string pathString = string.Empty;
      path = new List<int>();
      // Walks prev from end to start, so the list is reversed into start-first order. pathString
      // is built by prepending, so it already reads start-first. start == end gives [start].
      int pathStep = end;
      while(pathStep != -1) {
        pathString = pathStep.ToString() + " " + pathString;
        path.Add(pathStep);
        pathStep = prev[pathStep];
      }
      path.Reverse();
      // The step count is path.Count − 1. A negative maxDistance accepts any length, while 0
      // accepts only start == end, even though its iteration cap is 1000.
      if(maxDistance < 0 || path.Count - 1 <= maxDistance) {
        DebugLog.Print("FindPath({0},{1},{2}): Found path with {3} iterations.", start, end, maxDistance, iteration);
        DebugLog.Print("path: {0}", pathString);
      }else{
        path = null;
        DebugLog.Print("FindPath({0},{1},{2}): Path found exceeds max distance.", start, end, maxDistance);
      }
    }else{
      DebugLog.Print("FindPath({0},{1},{2}): No path after {3} iterations!!", start, end, maxDistance, iteration);
    }

    return path;
  }

  // -
  // Save planet vert, face & cell data to file.
  // -
  private void SavePlanet(string fileName) {
    // One value per line: vertex count, then x, y, z for each vertex; face count, then va, vb, vc,
    // na, nb, nc and centre; cell count, then id, sides, centre, direction and six interleaved v/n
    // pairs. LoadPlanet reads in exactly this order.
    StreamWriter writer = new StreamWriter(fileName);
    int n = icoVertices.Count;
    writer.WriteLine(n);
    for(int i = 0; i < n; i++) {
      writer.WriteLine(icoVertices[i].x);
      writer.WriteLine(icoVertices[i].y);
      writer.WriteLine(icoVertices[i].z);
    }

    int nF = icoFaces.Count;
    writer.WriteLine(nF);
    for(int i = 0; i < nF; i++) {
      writer.WriteLine(icoFaces[i].va);
      writer.WriteLine(icoFaces[i].vb);
      writer.WriteLine(icoFaces[i].vc);
      writer.WriteLine(icoFaces[i].na);
      writer.WriteLine(icoFaces[i].nb);
      writer.WriteLine(icoFaces[i].nc);
      writer.WriteLine(icoFaces[i].center.x);
      writer.WriteLine(icoFaces[i].center.y);
      writer.WriteLine(icoFaces[i].center.z);
    }

    int nC = geoCells.Count;
    writer.WriteLine(nC);
    for(int i = 0; i < nC; i++) {
      writer.WriteLine(geoCells[i].id);
      writer.WriteLine(geoCells[i].sides);
      writer.WriteLine(geoCells[i].center.x);
      writer.WriteLine(geoCells[i].center.y);
      writer.WriteLine(geoCells[i].center.z);
      writer.WriteLine(geoCells[i].direction.x);
      writer.WriteLine(geoCells[i].direction.y);
      writer.WriteLine(geoCells[i].direction.z);
      for(int j = 0; j < 6; j++) {
        writer.WriteLine(geoCells[i].v[j]);
        writer.WriteLine(geoCells[i].n[j]);
      }
    }

    writer.Close();
    DebugLog.Print("Saved {0}", fileName);
  }

  // -
  // Load planet vert, face & cell data from file.
  // -
  private bool LoadPlanet(string fileName) {
    // Any parse or I/O exception is logged and returns false. Lists replaced before the failure
    // stay replaced, and tile objects already built remain.
    try {
      using StreamReader reader = new StreamReader(fileName);
      
      int nV = int.Parse(reader.ReadLine());
      icoVertices = new List<Vector3>();
      for(int i = 0; i < nV; i++) {
        Vector3 v;
        v.x = float.Parse(reader.ReadLine());
        v.y = float.Parse(reader.ReadLine());
        v.z = float.Parse(reader.ReadLine());
        // Vertices are stored as read, without normalizing.
        icoVertices.Add(v);
      }

      int nF = int.Parse(reader.ReadLine());
      icoFaces = new List<Face>(nF);
      for(int i = 0; i < nF; i++) {
        icoFaces.Add(new Face());
        icoFaces[i].va = int.Parse(reader.ReadLine());
        icoFaces[i].vb = int.Parse(reader.ReadLine());
        icoFaces[i].vc = int.Parse(reader.ReadLine());
        icoFaces[i].na = int.Parse(reader.ReadLine());
        icoFaces[i].nb = int.Parse(reader.ReadLine());
        icoFaces[i].nc = int.Parse(reader.ReadLine());
        icoFaces[i].center.x = float.Parse(reader.ReadLine());
        icoFaces[i].center.y = float.Parse(reader.ReadLine());
        icoFaces[i].center.z = float.Parse(reader.ReadLine());
      }

      int nC = int.Parse(reader.ReadLine());
      geoCells = new List<Cell>(nC);
      for(int i = 0; i < nC; i++) {
        geoCells.Add(new Cell());
        geoCells[i].id = int.Parse(reader.ReadLine());
        geoCells[i].sides = int.Parse(reader.ReadLine());
        geoCells[i].center.x = float.Parse(reader.ReadLine());
        geoCells[i].center.y = float.Parse(reader.ReadLine());
        geoCells[i].center.z = float.Parse(reader.ReadLine());
        geoCells[i].direction.x = float.Parse(reader.ReadLine());
        geoCells[i].direction.y = float.Parse(reader.ReadLine());
        geoCells[i].direction.z = float.Parse(reader.ReadLine());
        geoCells[i].v = new int[6];
        geoCells[i].n = new int[6];
        for(int j = 0; j < 6; j++) {
          geoCells[i].v[j] = int.Parse(reader.ReadLine());
          geoCells[i].n[j] = int.Parse(reader.ReadLine());
        }
        // Flags restart at the creation defaults, water true for every cell; kLandTiles is applied
        // only in CreateGeoCellsAndResolveNeighbors.
        geoCells[i].playerID = -1;
        geoCells[i].walkable = true;
        geoCells[i].empty = true;
        geoCells[i].water = true;
        // Tiles are built from the loaded face centres, so icoFaces must be read before the cells.
        geoCells[i].tile = CreateCellTileObject(geoCells[i]);
        geoCells[i].highlight = CreateCellHighlightObject(geoCells[i]);
      }

      // The using declaration disposes the reader at the end of the scope as well.
      reader.Close();
      print("Loaded " + fileName);

    } catch(System.Exception e) {
      DebugLog.Print(e.Message);
      return false;
    }

    return true;
  }

  // -
  // Hard coded list of 'Land' cells.
  // -
  private readonly int[] kLandTiles = { 150, 149, 148, 131, 1, 153, 76, 37, 100, 77, 145, 19, 102, 73, 74, 70, 146, 100, 101,
    99, 4, 146, 159, 111, 154, 10, 55, 26, 54, 52, 2, 60, 58, 59, 30, 125, 124, 29, 28, 124, 3, 132, 133,
    32, 67, 40, 91, 93, 14, 43, 44, 42, 14, 45, 16, 94, 95 };
}
