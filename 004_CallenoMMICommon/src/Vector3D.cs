/*
 * Mutable value type for a 3D vector of doubles. It provides length, normalization and dot
 * product. The * operator gives the cross product of two vectors and the product of a Matrix3D
 * with a vector.
 */
using System;

namespace Calleno.MMICommon
{
    public struct Vector3D
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3D(double Xcomp, double Ycomp, double Zcomp)
        {
            X = Xcomp;
            Y = Ycomp;
            Z = Zcomp;
        }

        /// <summary>
        /// Length is recomputed on each access, three times here. A zero vector gives NaN
        /// components.
        /// </summary>
        public Vector3D Normalize()
        {
            Vector3D result;
            result.X = X / Length;
            result.Y = Y / Length;
            result.Z = Z / Length;
            return result;
        }

        public double Length
        {
            get
            {
                return Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2) + Math.Pow(Z, 2));
            }
        }

        public double dot(Vector3D vec1)
        {
            double result = X * vec1.X + Y * vec1.Y + Z * vec1.Z;
            return result;
        }

        // cross product
        public static Vector3D operator *(Vector3D A, Vector3D B)
        {
            Vector3D result;
            result.X = A.Y * B.Z - A.Z * B.Y;
            result.Y = A.Z * B.X - A.X * B.Z;
            result.Z = A.X * B.Y - A.Y * B.X;
            return result;
        }

        /// <summary>
        /// Each result component is one row of M times the vector, with Mij as row i, column j.
        /// </summary>
        public static Vector3D operator *(Matrix3D M, Vector3D Vec)
        {
            Vector3D result;
            result.X = M.M11 * Vec.X + M.M12 * Vec.Y + M.M13 * Vec.Z;
            result.Y = M.M21 * Vec.X + M.M22 * Vec.Y + M.M23 * Vec.Z;
            result.Z = M.M31 * Vec.X + M.M32 * Vec.Y + M.M33 * Vec.Z;
            return result;
        }
    }
}
