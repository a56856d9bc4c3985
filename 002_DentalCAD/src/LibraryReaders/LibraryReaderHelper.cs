/*
 * Turns an exact asymmetric-axis triple into a rotation matrix by matching three fixed cases.
 */
using System.Numerics;
using Vortice.Mathematics;
using Dental.VisLib.LibraryReaders.Items;

namespace Dental.CAD.LibraryReaders
{
   public class LibraryReaderHelper{
       public static Matrix4x4 getRotationMatrixFrom(AxisAsymmetric input){
           Matrix4x4 returnval = Matrix4x4.Identity;
           // The exact (0, 1, 0) axis gets a quarter turn about X, which in System.Numerics'
           // row-vector convention carries (0, 1, 0) onto (0, 0, 1); the (0, 0, 1) axis needs no
           // rotation.
           if(input.X == 0 && input.Z==0 && input.Y == 1){ // OccAxis
               returnval = Matrix4x4.CreateRotationX(MathHelper.PiOver2);
           }else if(input.X == 0 && input.Y == 0 && input.Z == 1){ // CenterPlate
               returnval = Matrix4x4.Identity;
           }else if(input.X == -1 && input.Y == 0 && input.Z == 0){ // Sleeve
               returnval = Matrix4x4.CreateRotationY(-MathHelper.PiOver2);
           }else throw new System.NotImplementedException();
           return returnval;
       }
    }
}
