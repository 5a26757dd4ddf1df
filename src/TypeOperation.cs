/*
 * Defines StateServer values and a flag set of operation kinds; TOUTES combines all four.
 */
using System;

namespace Milavik.Collecteur
{
	public enum StateServer { STOPPED=0, STARTED=1, SIMULED=2, STOPPING=3, STARTING=4, NONE=5};
	[Flags]
	public enum TypeOperation {NONE=0,INSTANCIATION=1, CONNECTION=2, READWRITE=4, REMOVE=8, TOUTES=INSTANCIATION|CONNECTION|READWRITE|REMOVE};
}
