/*
 * Converts between RGB colors and hue, saturation and lightness, with all three HSL values in the
 * 0 to 1 range.
 */
using UnityEngine;
using System;

public class SFHSLConverter{

	static public Color HSL2RGB(double h, double sl, double l)
	{
		double v;
		double r, g, b;
		
		r = l;   // default to gray
		g = l;
		b = l;
		// v is the largest output channel. At l = 0.5 it equals 0.5 * (1 + sl), so full saturation
		// gives v = 1.
		v = (l <= 0.5) ? (l * (1.0 + sl)) : (l + sl - l * sl);
		if (v > 0){
			double m;
			double sv;
			int sextant;
			double fract, vsf, mid1, mid2;
			  
			// m is the smallest channel, mirrored around l; when v equals m the color stays gray.
			m = l + l - v;
			sv = (v - m ) / v;
			h *= 6.0;
			// Hue times 6 selects one of six color wheel regions, and fract is the position inside
			// that region.
			sextant = (int)h;
			fract = h - sextant;
			vsf = v * sv * fract;
			mid1 = m + vsf;
			mid2 = v - vsf;
			switch (sextant)
			{
				// Sextant 6 comes only from h = 1.0 and wraps to red. For example, h = 0, sl = 1,
				// l = 0.5 gives v = 1 and m = 0, so the color is (1, 0, 0).
				case 6:
				case 0:
				  r = v;
				  g = mid1;
				  b = m;
				  break;
				case 1:
				  r = mid2;
				  g = v;
				  b = m;
				  break;
				case 2:
				  r = m;
				  g = v;
				  b = mid1;
				  break;
				case 3:
				  r = m;
				  g = mid2;
				  b = v;
				  break;
				case 4:
				  r = mid1;
				  g = m;
				  b = v;
				  break;
				case 5:
				  r = v;
				  g = m;
				  b = mid2;
				  break;
			}
		}
		return new Color((float)r, (float)g, (float)b);
	}
	
	/// <summary>
	/// Fills h, s and l from the RGB channels. Black returns all zeros, and grays return s = 0 and
	/// h = 0.
	/// </summary>
	static public void RGB2HSL(Color rgb, out double h, out double s, out double l)
	{
        double r = rgb.r;
        double g = rgb.g;
        double b = rgb.b;
        
        h = 0;
        s = 0; 
        l= 0; 
        double v = Math.Max(r,g); 
        v = Math.Max(v, b);
        double m = Math.Min(r,g); 
        m = Math.Min(m, b);
        l = (m + v) / 2.0;
        if (l <= 0.0)
            return ;
        double vm = v - m;
        s = vm;
        // Saturation divides the max-min spread by v + m for dark colors and by 2 - v - m for
        // light ones.
        if (s > 0.0) {
            s /= (l <= .5) ? (v + m) : (2.0 - v - m) ;
        } else {
            return ;
        }
        double r2 = (v - r) / vm;
        double g2 = (v - g) / vm;
        double b2 = (v - b) / vm;
        // Pure red (1, 0, 0) takes this branch with b2 = 1, giving h = 6 / 6 = 1.0. HSL2RGB maps
        // that value back to red through case 6.
        if (r == v) {
            h = (g == m ? 5.0 + b2 : 1.0 - g2);
        } else if (g == v) {
            h = (b == m ? 1.0 + r2 : 3.0 - b2);
        } else {
            h = (r == m ? 3.0 + g2 : 5.0 - r2);
        }
        h /= 6.0;
	}
}
