/*
 * Fills the color tables colarr2 and colarr3 for the palette chosen by colpal, and turns a box
 * dragged on pictureBox1 into a new view. colorpalette either computes one of fourteen built-in
 * three-segment gradients or reads 7671 pixels from a palette button's image. It then blends
 * colarr3 toward colarr2 above index 2560, converts colarr2 to CMYK when globals.cmyk is set, and
 * builds run-boundary tables from both. The mouse-up handler converts the box into a range,
 * center, iteration count and precision level written to the text boxes, and starts a plot when a
 * point-click release lands inside the box. Both methods share form fields such as temp and temp2.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

using Triple;

namespace Fractal
{
	public partial class MainForm
	{
		/// <summary>
		/// Branches for colpal 0 to 13 write colarr2 in three index segments (0–2559, 2560–5119 and
		/// 5120–7670) but write colarr3 only for 0–2559; the blend further down fills colarr3 above
		/// that. All arithmetic is integer and multiplies before dividing, so a ramp such as
		/// 9*s/100+25 reaches exactly 255 at s=2559 (23031/100 = 230, plus 25).
		/// </summary>
		private void colorpalette() 
		{ 
			int c;
			int d;
			int e; 
			int n;
			int m;
			int y;
			int x;
			int s;
			//Build color pallette 
			if (colpal == 0) { 
				// Palette 0 ramps red in colarr2 from 25 to 255 with green and blue at 0. Its
				// colarr3 is a dimmer reddish ramp: red 45 to 254, green and blue 20 to 89.
				for (s = 0; s < 2560; s++) { 
					c = (9 * s / 100) + 25; 
					colarr2[s, 0] = (byte) c;
					colarr2[s, 1] = 0;
					colarr2[s, 2] = 0;
					e = (210 * s / 2560) + 45; 
					m = (70 * s / 2560) + 20; 
					colarr3[s, 0] = (byte) e;
					colarr3[s, 1] = (byte) m;
					colarr3[s, 2] = (byte) m;

				}
				// Red stays at 255 while green rises one step per ten indices, reaching 255 at
				// 5119. The third segment does the same for blue, so the table ends at white.
				for (x = 2560; x < 5120; x++) { 
					colarr2[x, 0] = 255;
					colarr2[x, 1] = (byte) ( (x-2560)/10 );
					colarr2[x, 2] = 0;
				}
				for (y = 5120; y < 7671; y++) { 
					colarr2[y, 0] = 255;
					colarr2[y, 1] = 255;
					colarr2[y, 2] = (byte) ( (y-5120)/10 );
				}
			}			
			if (colpal == 1) { 
				// Palette 1 follows palette 0 with green as the first rising channel. Its colarr3
				// divides by 255 instead of 2560, so e = 21*s/255+45 still reaches 255 at s=2559
				// (53739/255 = 210).
				for (s = 0; s < 2560; s++) { 
					c = (9 * s / 100) + 25; 
					colarr2[s, 0] = 0;
					colarr2[s, 1] = (byte) c;
					colarr2[s, 2] = 0;
					e = (21 * s / 255) + 45; 
					m = (18 * s / 255) + 25; 
					colarr3[s, 0] = (byte) m;
					colarr3[s, 1] = (byte) e;
					colarr3[s, 2] = 0;

				}
				for (y = 2560; y < 5120; y++) { 
					colarr2[y, 0] = (byte) ((y-2560)/10);
					colarr2[y, 1] = 255;
					colarr2[y, 2] = 0;
				}
				for (x = 5120; x < 7671; x++) { 
					colarr2[x, 0] = 255;
					colarr2[x, 1] = 255;
					colarr2[x, 2] = (byte) ((x-5120)/10);
				}
			}			
			if (colpal == 2) { 
				for (s = 0; s < 2560; s++) { 
					c = (9 * s / 100) + 25; 
					colarr2[s, 0] = 0;
					colarr2[s, 1] = 0;
					colarr2[s, 2] = (byte) c;
					e = (20 * s / 255) + 55; 
					m = (8 * s / 255) + 25; 
					colarr3[s, 0] = (byte) m;
					colarr3[s, 1] = (byte) m;
					colarr3[s, 2] = (byte) e;

				}
				for (x = 2560; x < 5120; x++) { 
					// Red rises at half the rate of green, so it only reaches 127 by 5119. The
					// third segment continues red from 128 to 255 at 7670.
					colarr2[x, 0] = (byte) ((x-2560)/20);
					colarr2[x, 1] = (byte) ((x-2560)/10);
					colarr2[x, 2] = 255;
				}
				for (y = 5120; y < 7671; y++) { 
					colarr2[y, 0] = (byte) (((y-5120)/20)+128);
					colarr2[y, 1] = 255;
					colarr2[y, 2] = 255;
				}
			}			
			if (colpal == 3) { 
				for (s = 0; s < 2560; s++) { 
					c = (9 * s / 100) + 25; 
					e = (167 *s /2559) + 25;
					colarr2[s, 0] = (byte) c;
					colarr2[s, 1] = 0;
					colarr2[s, 2] = (byte) e;
					e = (20 * s / 255) + 55; 
					m = (12 * s / 255) + 25; 
					colarr3[s, 0] = (byte) e;
					colarr3[s, 1] = (byte) m;
					colarr3[s, 2] = (byte) e;

				}
				for (y = 2560; y < 5120; y++) { 
					// Blue climbs from 192 to 255 across this segment: 63*(y-2560)/2559 is 0 at
					// 2560 and 63 at 5119.
					c = (63 * (y-2560) / 2559 ) + 192;
					colarr2[y, 0] = 255;
					colarr2[y, 1] = 0;
					colarr2[y, 2] = (byte) (c);
				}
				for (x = 5120; x < 7671; x++) { 
					colarr2[x, 0] = 255;
					colarr2[x, 1] = (byte) ((x-5120)/10);
					colarr2[x, 2] = 255;
				}
			}			
			if (colpal == 4) { 
				for (s = 0; s < 2560; s++) { 
					colarr2[s, 0] = 0;
					colarr2[s, 1] = 60;
					// Blue rises one step per ten indices from 0 to 255, with green fixed at 60.
					colarr2[s, 2] = (byte) (s/10);
					e = (23 * s / 255) + 25; 
					m = (7 * s / 255) + 25; 
					c = (15 * s / 255) + 45;
					colarr3[s, 0] = (byte) m;
					colarr3[s, 1] = 80;
					colarr3[s, 2] = (byte) e;

				}
				for (y = 2560; y < 5120; y++) { 
					// Green runs from 60 to 255, carrying on from the fixed 60 of the first
					// segment.
					c = (195 * (y-2560) / 2559) + 60;
					colarr2[y, 0] = 0;
					colarr2[y, 1] = (byte) (c);
					colarr2[y, 2] = 255;
				}
				for (x = 5120; x < 7671; x++) { 
					colarr2[x, 0] = (byte) (((x-5120)/10));
					colarr2[x, 1] = (255);
					colarr2[x, 2] = 255;
				}
			}		    
    		if (colpal == 5) { 
				for (s = 0; s < 2560; s++) { 
					c = ((177 *(s-0) /2559) + 15);
					colarr2[s, 0] = (byte) c;
					colarr2[s, 1] = (byte) c;
					colarr2[s, 2] = 0;
					e = (20 * s / 255) + 55; 
					m = (20 * s / 255) + 55; 
					c = (13 * s / 255) + 25;
					colarr3[s, 0] = (byte) c;
					colarr3[s, 1] = (byte) m;
					colarr3[s, 2] = (byte) c;

				}
				for (y = 2560; y < 5120; y++) { 
					// c starts at 196 at y=2560, because 127*10/2559 is 0, and is clipped once it
					// would pass 255. e = y/10-384 stays at 0 until y reaches 3840 and is 127 at
					// 5119.
					c = (127* (y-2550)/2559)+196;
					if (c > 255) {c = 255;}
					e = (y/10)-384;
					if (e < 0) {e = 0;}
					colarr2[y, 0] = (byte) (c);
					colarr2[y, 1] = (byte) (c);
					colarr2[y, 2] = (byte) (e);
				}
				for (x = 5120; x < 7671; x++) { 
					// Blue resumes at 127 and climbs one step per twenty indices to 254 at 7670.
					c = ((x-5120)/20) +127;
					colarr2[x, 0] = 255;
					colarr2[x, 1] = 255;
					colarr2[x, 2] = (byte) ( c );
				}
			}			
			if (colpal == 6) { 
				for (s = 0; s < 2560; s++) { 
					c = (202 * s / 2559) + 25; 
					d = (68 * s /2559) ;
					colarr2[s, 0] = 0;
					colarr2[s, 1] = (byte) d;
					colarr2[s, 2] = (byte) c;
					e = (21 * s / 256) + 45; 
					m = (10 * s / 256) + 25; 
					colarr3[s, 0] = (byte) m;
					colarr3[s, 1] = (byte) m;
					colarr3[s, 2] = (byte) e;

				}
				for (y = 2560; y < 5120; y++) { 
					c = (187 * (y-2560) / 2559) + 68;
					// d falls from 227 to 0 while c rises from 68 to 255, so blue fades as green
					// takes over.
					d = 227-(227 * (y-2560) / 2559) ;
					colarr2[y, 0] = (byte) ((y-2560)/10);
					colarr2[y, 1] = (byte) (c);
					colarr2[y, 2] = (byte) (d);
				}
				for (x = 5120; x < 7671; x++) { 
					c = (x-5120)/10 ;
					colarr2[x, 0] = 255;
					colarr2[x, 1] = 255;
					colarr2[x, 2] = (byte) ( c );
				}
			}    
			if (colpal == 7) { 
				for (s = 0; s < 2560; s++) { 
					// Red stays 0 until s passes 960, with negative values clipped, then ramps to
					// 255 near s=2550. Blue meanwhile rises from 35 to 192.
					c = ((255 * (s-960) /1590));
					if (c <0) {c=0;}
					if (c > 255) {c = 255;}
					e = (157 *s /2559) + 35;
					colarr2[s, 0] = (byte) c;
					colarr2[s, 1] = 0;
					colarr2[s, 2] = (byte) e;
					e = (21 * s / 255) + 45; 
					c = (21 * s / 255) + 25; 
					m = (8 * s / 255) + 25; 
					colarr3[s, 0] = (byte) c;
					colarr3[s, 1] = (byte) m;
					colarr3[s, 2] = (byte) e;

				}
				for (x = 2560; x < 5120; x++) { 
					c = (63 * (x-2560) / 2550 ) + 192;
					colarr2[x, 0] = 255;
					colarr2[x, 1] = 0;
					colarr2[x, 2] = (byte) (c);
				}
				for (y = 5120; y < 7671; y++) { 
					colarr2[y, 0] = 255;
					colarr2[y, 1] = (byte) ((y-5120)/10);
					colarr2[y, 2] = 255;
				}
			}    
			if (colpal == 8) { 
				for (s = 0; s < 2560; s++) { 
					c = (230 * s / 2550) + 25; 
					d = (54 * s / 2550) + 10;
					colarr2[s, 0] = (byte) d;
					colarr2[s, 1] = (byte) c;
					colarr2[s, 2] = 0;
					e = (19 * s / 255) + 65; 
					c = (20 * s / 255) + 45; 
					m = (6 * s / 255) + 15; 
					colarr3[s, 0] = (byte) m;
					colarr3[s, 1] = (byte) c;
					colarr3[s, 2] = (byte) e;

				}
				for (x = 2560; x < 5120; x++) { 
					// Red starts at 64 and drops one step per ten indices to 0 by x=3200, while
					// blue rises from 0 to 127.
					c = 64 - (x-2560)/10;
					if (c < 0) { c = 0;}
					e = (127 * (x-2560)/2550);
					colarr2[x, 0] = (byte) c;
					colarr2[x, 1] = 255;
					colarr2[x, 2] = (byte) ( e );
				}
				for (y = 5120; y < 7671; y++) { 
					c = ((y-5120)/20);
					colarr2[y, 0] = (byte ) c;
					colarr2[y, 1] = 255;
					// Red rises from 0 to 127 at one step per twenty indices. Blue, (c+1280)/10,
					// stays between 128 and 140, just above where the second segment ended.
					colarr2[y, 2] = (byte) ( (c+1280)/10 );
				}
			}			
			if (colpal == 9) { 
				for (s = 0; s < 2560; s++) { 
					c = (225 * s / 2550) +30; 
					d = (119 * s / 2550) +8;
					colarr2[s, 0] = (byte) c;
					colarr2[s, 1] = (byte) d;
					colarr2[s, 2] = 0;
					c = (20 * s / 255) + 45; 
					colarr3[s, 0] = (byte) c;
					colarr3[s, 1] = (byte) c;
					colarr3[s, 2] = (byte) c;

				}
				for (x = 2560; x < 5120; x++) { 
					// Green goes from 127 to 255 with red held at 255. In the next segment blue
					// rises to 196 at 7670.
					c = 128 * (x-2560)/2550 +127;
					colarr2[x, 0] = 255;
					colarr2[x, 1] = (byte) c;
					colarr2[x, 2] = 0 ;
				}
				for (y = 5120; y < 7671; y++) { 
					c = 196 * (y-5120)/2550;
					colarr2[y, 0] = 255;
					colarr2[y, 1] = 255;
					colarr2[y, 2] = (byte) c ;
				}
			}			
			if (colpal == 10) { 
				for (s = 0; s < 2560; s++) { 
					c = (157 * s / 2550) + 35; 
					d = ((200 * s / 2550)- 50);
					if (d <0) { d = 0;}
					colarr2[s, 0] = (byte) c;
					colarr2[s, 1] = 0;
					colarr2[s, 2] = (byte) d;
					c = ((200 * s /2550)+ 45); 
					d = ((150 * s / 2550)+ 15);
					m = ((75 * s / 2550)+ 15);
					colarr3[s, 0] = (byte) c;
					colarr3[s, 1] = (byte) m;
					colarr3[s, 2] = (byte) d;

				}
				for (x = 2560; x < 5120; x++) { 
					// Red falls from 192 to 150 while blue rises from 150 to 255 and green from 0
					// to 100.
					c = (192-(42*(x-2560)/2550));
					d = 105 * (x-2560)/2550 +150;
					m = 100 *(x-2560)/2550;
					colarr2[x, 0] = (byte) (c);
					colarr2[x, 1] = (byte) (m);
					colarr2[x, 2] = (byte) d;
				}
				for (y = 5120; y < 7671; y++) { 
					c = (105 * (y-5120) / 2550 ) + 150;
					d = 155 * (y-5120) / 2550 + 100;
					colarr2[y, 0] = (byte) (c);
					colarr2[y, 1] = (byte) d;
					colarr2[y, 2] = 255;
				}
			}    
			if (colpal == 11) { 
				for (s = 0; s < 2560; s++) { 
					c = (157 * s / 2550) + 35; 
					// Green stays 0 for s below 1280, with negatives clipped, then rises to 127 by
					// 2559.
					d = ((s-1280)/10);
					if (d < 0) { d = 0;}
					colarr2[s, 0] = (byte) c;
					colarr2[s, 1] = (byte) d;
					colarr2[s, 2] = 0;
					c = (20 * s / 255) + 45; 
					m = (6 * s / 255) + 15; 
					colarr3[s, 0] = (byte) c;
					colarr3[s, 1] = (byte) c;
					colarr3[s, 2] = (byte) m;

				}
				for (x = 2560; x < 5120; x++) { 
					c = (63 * (x-2560)/2550 +192);
					d = (127 * (x-2560)/2550) + 128;
					colarr2[x, 0] = (byte) c;
					colarr2[x, 1] = (byte) d;
					colarr2[x, 2] = 0 ;
				}
				for (y = 5120; y < 7671; y++) { 
					c = ((y-5120)/10);
					colarr2[y, 0] = 255;
					colarr2[y, 1] = 255;
					colarr2[y, 2] = (byte) c ;
				}
			}    
			if (colpal == 12) { 
				for (s = 0; s < 2560; s++) { 
					c = (215 * s / 2550) + 40; 
					d = (129 * s / 2550) + 24; 
					m = (65 * s / 2550) + 12;
					colarr2[s, 0] = (byte) m;
					colarr2[s, 1] = (byte) d;
					colarr2[s, 2] = (byte) c;
					c = (20 * s / 255) + 45; 
					colarr3[s, 0] = (byte) c;
					colarr3[s, 1] = (byte) c;
					colarr3[s, 2] = (byte) c;

				}
				for (x = 2560; x < 5120; x++) { 
					// Blue falls from 255 to 0 while red and green rise to 255, ending the segment
					// at full red and green with no blue.
					c = 255 - (x-2560)/10;
					d = (153 + (102*(x-2560)/2550));
					m = (77 + (178*(x-2560)/2550));
					colarr2[x, 0] = (byte) (m);
					colarr2[x, 1] = (byte) (d);
					colarr2[x, 2] = (byte) c ;
				}
				for (y = 5120; y < 7671; y++) { 
					c = ((y-5120)/10);
					colarr2[y, 0] = 255;
					colarr2[y, 1] = 255;
					colarr2[y, 2] = (byte) c ;
				}
			}		    
			if (colpal == 13) { 
				for (s = 0; s < 2560; s++) { 
					c = (215 * s / 2550) + 40; 
					d = (129 * s / 2550) + 24; 
					m = (47 * s / 2550) + 30;
					colarr2[s, 0] = (byte) c;
					colarr2[s, 1] = (byte) d;
					colarr2[s, 2] = (byte) m;
					c = (20 * s / 255) + 45; 
					d = (17 * s / 255) + 35; 
					m = (6 * s / 255) + 15;
					colarr3[s, 0] = (byte) c;
					colarr3[s, 1] = (byte) d;
					colarr3[s, 2] = (byte) m;

				}
				for (y = 2560; y < 5120; y++) { 
					// Red is held at 255 with green 153 to 225 and blue 77 to 127. The third
					// segment lifts green to 255 and blue from 127 to 255.
					d = (153 + (72*(y-2560)/2550));
					m = (77 + (50*(y-2560)/2550));
					colarr2[y, 0] = 255;
					colarr2[y, 1] = (byte) d;
					colarr2[y, 2] = (byte) m;
				}
				for (x = 5120; x < 7671; x++) { 
					c = (127+ (128*(x-5120)/2550));
					d = (225 +(30*(x-5120)/2550));
					colarr2[x, 0] = 255;
					colarr2[x, 1] = (byte) d;
					colarr2[x, 2] = (byte) c ;
				}
			}
		    
			//color map graphic
			if ( colpal>=14)
			{
				byte[] rgbValues;
				// Starts as a blank 7671×1 bitmap. It stays blank only for colpal above 32, since
				// each value from 14 to 32 replaces it with the matching button's background
				// image.
				Bitmap colimage = new Bitmap(7671,1);
				if (colpal==14){colimage = (Bitmap)buttonPalette14.BackgroundImage;}
				if (colpal==15){colimage = (Bitmap)buttonPalette15.BackgroundImage;}
				if (colpal==16){colimage = (Bitmap)buttonPalette16.BackgroundImage;}
				if (colpal==17){colimage = (Bitmap)buttonPalette17.BackgroundImage;}
				if (colpal==18){colimage = (Bitmap)buttonPalette18.BackgroundImage;}
				if (colpal==19){colimage = (Bitmap)buttonPalette19.BackgroundImage;}
				if (colpal==20){colimage = (Bitmap)buttonPalette20.BackgroundImage;}
				if (colpal==21){colimage = (Bitmap)buttonPalette21.BackgroundImage;}
				if (colpal==22){colimage = (Bitmap)buttonPalette22.BackgroundImage;}
				if (colpal==23){colimage = (Bitmap)buttonPalette23.BackgroundImage;}
				if (colpal==24){colimage = (Bitmap)buttonPalette24.BackgroundImage;}
				if (colpal==25){colimage = (Bitmap)buttonPalette25.BackgroundImage;}
				if (colpal==26){colimage = (Bitmap)buttonPalette26.BackgroundImage;}
				if (colpal==27){colimage = (Bitmap)buttonPalette27.BackgroundImage;}
				if (colpal==28){colimage = (Bitmap)buttonPalette28.BackgroundImage;}
				if (colpal==29){colimage = (Bitmap)buttonPalette29.BackgroundImage;}
				if (colpal==30){colimage = (Bitmap)buttonPalette30.BackgroundImage;}
				if (colpal==31){colimage = (Bitmap)buttonPalette31.BackgroundImage;}
				if (colpal==32){colimage = (Bitmap)buttonPalette32.BackgroundImage;}
				
				// Locks the single row of 7671 pixels read-only, copies Stride*Height bytes into a
				// managed array and unlocks. The loops below read only that copy.
				System.Drawing.Imaging.BitmapData bmpData = colimage.LockBits(new Rectangle(0, 0, 7671,1),System.Drawing.Imaging.ImageLockMode.ReadOnly, colimage.PixelFormat);
				int size = (bmpData.Stride * bmpData.Height);
				rgbValues = new byte[size];
				System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, rgbValues, 0, size);
				colimage.UnlockBits(bmpData);

				for ( int xxx=0; xxx < 7671; xxx++)
				{
					// Reads three bytes per pixel and stores them in reverse: the first byte of
					// each triple lands in channel 2 and the third in channel 0, the channel the
					// CMYK step treats as red.
					colarr2[xxx,2] = rgbValues[(xxx*3)+0];
					colarr2[xxx,1] = rgbValues[(xxx*3)+1];
					colarr2[xxx,0] = rgbValues[(xxx*3)+2];
				}
				// colarr3 becomes a lighter, less saturated copy. Each channel is raised by 15,
				// averaged with the mean of the three raised channels and clipped at 255. For 100,
				// 50, 0 the raised values are 115, 65, 15, the mean is 65, and the result is 90,
				// 65, 40.
				for ( int xxx=0; xxx < 7671; xxx++)
				{
					int g,r,b;
					r = colarr2[xxx,0] + 15;
					g = colarr2[xxx,1] + 15;
					b = colarr2[xxx,2] + 15;
					temp2 = (r+g+b)/3;
					r = (r+temp2)/2;
					g = (g+temp2)/2;
					b = (b+temp2)/2;
					if (r > 255) {r = 255;}
					if (g > 255) {g = 255;}
					if (b > 255) {b = 255;}
					colarr3[xxx,0] = (byte) r;
					colarr3[xxx,1] = (byte) g;
					colarr3[xxx,2] = (byte) b;
				}
			}
			
		    //AA palette
			colarr2[0,0] = 0;
			// Entry 0 of colarr2 is forced to black in every palette, overwriting what the branch
			// wrote.
			colarr2[0,1] = 0;
			colarr2[0,2] = 0;
			// From 2560 up to xres_max, colarr3 blends its own entry at 2550 toward colarr2 at the
			// same index, with weight (xxx-2560)/1280: 0 at 2560, 0.5 at 3200 and 1 at 3840. Past
			// 3840 the weight exceeds 1 and extrapolates beyond colarr2, so the result is clipped
			// to 0..255.
			for ( int xxx=2560; xxx < xres_max; xxx ++)
			{
				temp = ( xxx - 2560f) / 1280f;
				for ( int xx=0; xx < 3; xx++)
				{	
					temp2 = (int) ((1-temp) * colarr3[2550,xx] + temp * colarr2[xxx,xx]);
					if (temp2 > 255)  { temp2 = 255; }
					if (temp2 < 0) { temp2 = 0;}
					colarr3[xxx,xx] = (byte) temp2;
				}
			}
			// From xres_max to the end, colarr3 takes colarr2 unchanged.
			for (int xxx=0;xxx<3; xxx++)
			{
				for (int xxxx=xres_max; xxxx<7671; xxxx++)
				{
					colarr3[xxxx,xxx] = colarr2[xxxx,xxx];
				}
			}
			

			// Rewrites colarr2 entries 0 to 7668 in place. Channel 3 gets K = 255 - max(R,G,B),
			// and channels 0 to 2 get (255 - channel - K) * 255/(255 - K), floored at 0. For 200,
			// 100, 50 this gives K 55, scale 1.275, and C, M, Y of 0, 127, 191. colarr3 is not
			// converted.
			if (globals.cmyk)
			{
				for (int d2=0; d2 < 7669; d2++)
				{
					double dR,dG,dB,dscale,dmax;
					dR = colarr2[d2,0];
					dG = colarr2[d2,1];
					dB = colarr2[d2,2];
					dmax = dR;
					if (dG > dR) {dmax = dG;}
					if (dB > dmax) {dmax = dB;}
					dmax = 255d - dmax;
					colarr2[d2,3] = (byte) dmax;
					dscale = 0d;
					// For black, dscale stays 0 instead of dividing by zero, so C, M and Y come out 0
					// and K 255.
					if (dmax <255d)
					{	dscale = 255d/ (255d-dmax); }
					// Channel 0 uses dmax while it still holds K. The next two channels read K
					// back from colarr2[d2,3], because by then dmax has been overwritten.
					dmax = (255d - dR - dmax) * dscale;
					if (dmax < 0d) {dmax = 0d;}
					colarr2[d2,0] = (byte) dmax;
					dmax = (255d - dG - colarr2[d2,3]) * dscale;
					if (dmax < 0d) {dmax = 0d;}
					colarr2[d2,1] = (byte) dmax;
					dmax = (255d - dB - colarr2[d2,3]) * dscale;
					if (dmax < 0d) {dmax = 0d;}
					colarr2[d2,2] = (byte) dmax;
	
				}
			}
			
			//timesaver arrays
			n = 3;
			// n includes the fourth channel only when colarr2 holds CMYK data.
			if (globals.cmyk) { n = 4;}
			// For each channel, the scan finds indices where the value differs from the one
			// before. Every index in a run of equal values gets colarrlo set to the first index of
			// its run and colarrhi set to the index where the next value starts. For values 10,
			// 10, 10, 12 at indices 1 to 4, indices 1 to 3 get lo 1 and hi 4. Index 0 is never
			// written, since the first run starts at 1.
			for (d=0; d < n; d++ )
			{
				int jj = 1;
				for ( int d2=2; d2 < 7669; d2++)
				{
					if (colarr2[d2,d] != colarr2[d2-1,d])
					{
						for (int d3=jj; d3 < d2; d3++)
						{colarrhi[d3,d] = d2; colarrlo[d3,d] = jj;}
						jj = d2;
					}
				}
				// Indices after the last change, up to 7670, get hi 7670.
				for (int d3 = jj; d3 < 7671; d3++)
				{
					colarrhi[d3,d] = 7670; colarrlo[d3,d] = jj;
					jj = 7669;
				}
			}
		        
			// Runs the same scan over colarr3, filling colarrhi3 and colarrlo3.
			for ( d=0; d < n; d++ )
			{
				int jj=1;
				for ( int d2=2; d2 < 7669; d2++)
				{
					if (colarr3[d2,d] != colarr3[d2-1,d])
					{
						for (int d3=jj; d3 < d2; d3++)
						{colarrhi3[d3,d] = d2; colarrlo3[d3,d] = jj;}
						jj = d2;
					}
				}
				for (int d3 = jj; d3 < 7671; d3++)
				{
					colarrhi3[d3,d] = 7669; colarrlo3[d3,d] = jj;
					jj = 7669;
				}
			}


		}
		
		
		/// <summary>
		/// Acts only when no stitch job or plot is running. A release after a box drag turns the
		/// box into a new range, center, iteration count and precision level. With pointclick set,
		/// a release inside the box then starts the plot. g blocks that plot when no box was being
		/// drawn or when the release falls outside the box.
		/// </summary>
		private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
		{
			int g;
			g = 0;
			if (globals.stitchme ==0 & plotting==0)
			{
				if (mousedraw != 0)
				{
					mousedraw = 0;
					// A zero-width box leaves all the text boxes unchanged.
					temp2 = box_right - box_left;
					if (Math.Abs(temp2) > 0)
					{
						// temp is the box width as a fraction of the drawable width, Width minus
						// 4, so the new range is that fraction of xrange.
						temp = Convert.ToSingle(temp2) / Convert.ToSingle(pictureBox1.Width-4);
						textR.Text = Convert.ToString(temp*xrange);
						
						prec = 0;

						aspectratio = Convert.ToSingle(winsizex) / Convert.ToSingle(winsizey);
						
						double dd1,dd2,dd3;
						dd1 = (double)(xrange*temp)/winsizex;
						dd2 = (double)(xrange*temp)/(winsizex+1);
						// dd3 is how much the per-pixel step changes between winsizex and
						// winsizex+1 pixels, range/(w*(w+1)); aprec counts the decimal digits
						// needed to resolve it at the current center. For center -0.75, new range
						// 1e-8 and w = 800: dd3 ≈ 1.56e-14, aprec = (int)(-0.12 + 13.81) + 1 = 14,
						// so prec becomes 1.
						dd3 = dd1-dd2;
						aprec = (int) (Math.Log10(Math.Abs(xcenterd))-Math.Log10(dd3)) + 1;
						if (aprec > 9) {prec = 1; }
						if (aprec > 18) {prec = 2; }
						if (aprec > 21) {prec = 3; }
						if (aprec > 26) {prec = 4; }
						// prec picks the center type used below: 0 float, 1 double, 2 Trip, 3
						// Quadruple, 4 BigRat. labelPrec shows prec+1, or AP at level 4.
						if (prec < 4) {labelPrec.Text = Convert.ToString(prec+1);}
						else {labelPrec.Text = "AP";}
						
						// Iterations follow a power law of the new range, times itermodifier. For
						// a range of 1e-8, 1585 * (1e-8)^-0.274 comes to about 246,000.
						temp = (float) (1585 * Math.Pow((double)(temp*xrange),-0.27397738)) * itermodifier;
						textIter.Text = Convert.ToString(Convert.ToUInt64(temp));
						
						// Each branch computes the same center: the box midpoint's pixel offset,
						// ((right+left) - Width + 6)/2, scaled by xrange/(Width-4) and added to
						// the center in that branch's type. The y offset is negated because screen
						// y grows downward. It also uses the width scale, so one pixel covers the
						// same distance on both axes.
						if (prec==0)
						{
							temp = Convert.ToSingle((box_right+box_left) - pictureBox1.Width + 6) *xrange/Convert.ToSingle(pictureBox1.Width-4) / 2.0f + xcenter;
							textX.Text = Convert.ToString(temp);
							temp = Convert.ToSingle((0-box_bottom-box_top)+pictureBox1.Height -6) *xrange/Convert.ToSingle(pictureBox1.Width-4)/2.0f + ycenter;
							textY.Text = Convert.ToString(temp);
						}
						if (prec==1)
						{
							double dp;
							// The offset is still computed in float; only the center is double.
							dp = Convert.ToSingle((box_right+box_left) - pictureBox1.Width + 6) *xrange/Convert.ToSingle(pictureBox1.Width-4) / 2.0f + xcenterd;
							textX.Text = Convert.ToString(dp);
							dp = Convert.ToSingle((0-box_bottom-box_top)+pictureBox1.Height -6) *xrange/Convert.ToSingle(pictureBox1.Width-4)/2.0f + ycenterd;
							textY.Text = Convert.ToString(dp);
						}
						if (prec==3)
						{
							Quadruple qx;
							qx = (Quadruple) ((box_right+box_left) - pictureBox1.Width + 6) / (Quadruple) 2 * (Quadruple) xrange /(Quadruple)(pictureBox1.Width-4) + globals.xcenterq;
							textX.Text = qx.ToString();
							qx = (Quadruple) ((0-box_bottom-box_top)+ pictureBox1.Height - 6) / (Quadruple) 2 * (Quadruple) xrange /(Quadruple)(pictureBox1.Width-4) + globals.ycenterq;
							textY.Text = qx.ToString();
						}
						if (prec==2)
						{
							Trip tx;
							tx = (Trip) ((box_right+box_left) - pictureBox1.Width + 6) / (Trip) 2 * (Trip) xrange /(Trip)(pictureBox1.Width-4) + globals.xcentert;
							textX.Text = tx.ToString(TripleStringFormat.ScientificExact);
							tx = (Trip) ((0-box_bottom-box_top)+ pictureBox1.Height - 6) / (Trip) 2 * (Trip) xrange /(Trip)(pictureBox1.Width-4) + globals.ycentert;
							textY.Text = tx.ToString(TripleStringFormat.ScientificExact);
						}
						if (prec==4)
						{
							BigRat tttt;
							// The offset is computed in float, converted to BigRat and added to
							// xcentera, so only the center carries the extra precision.
							tttt = BigRat.Add ( BigRat.DoubleToBigRat(
							Convert.ToSingle((box_right+box_left) - pictureBox1.Width + 6) *xrange/Convert.ToSingle(pictureBox1.Width-4) / 2.0f , 20) , xcentera);
							textX.Text = BigRat.ToString(tttt);
							tttt = BigRat.Add ( BigRat.DoubleToBigRat(
							Convert.ToSingle((0-box_bottom-box_top)+pictureBox1.Height -6) *xrange/Convert.ToSingle(pictureBox1.Width-4)/2.0f , 20) , ycentera);
							textY.Text = BigRat.ToString(tttt);
						}
						
					}
				}
			else
				{g=1;}
				//PLOT PLOT PLOT
				if (pointclick == 1)
				{
					// Each test checks one axis for one drag direction. For a box drawn rightward
					// from the press point xp, a release left of xp or right of box_right lies
					// outside. Because | binds tighter than &&, the direction check guards the
					// whole pair.
					if (box_right > xp && e.X < xp | e.X > box_right) {g=1;}
					if (box_right < xp && e.X < box_right | e.X > xp) {g=1;}
					if (box_bottom > yp && e.Y < yp | e.Y > box_bottom) {g=1;}
					if (box_bottom < yp && e.Y < box_bottom | e.Y > yp) {g=1;}
					if ( g==0)
					{
						// Starts the plot by calling PlotMe_Click with the active form as sender
						// and null event args.
						PlotMe_Click(Form.ActiveForm, null);
					}
				}
			}
		}
	}
}
