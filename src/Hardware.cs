using System;
using System.Collections.Generic;
using System.Management;

namespace MiveZa {
    // Módulo de memoria (de qué marca, modelo, tamaño, velocidad y ranura son las RAM)
    internal class MemModule {
        public long Bytes;
        public int Speed;        // velocidad (MHz)
        public int Configured;   // velocidad a la que está trabajando
        public int Type;         // tipo DDR
        public int FormFactor;   // DIMM o SO-DIMM
        public bool Soldered;
        public string Locator = "";
        public string Bank = "";
        public string Maker = "";
        public string Part = "";
    }

    // Disco físico (cada disco duro o SSD de la computadora)
    internal class DiskInfo {
        public int Number = -1;
        public string Name = "";      // modelo que informa el fabricante
        public string Serial = "";
        public string Firmware = "";
        public long Size;
        /// <summary>
        /// Same codes Eval uses to tell HDD from SSD; other values are treated as unknown.
        /// </summary>
        public int Media;             // 3 = mecánico, 4 = SSD, 5 = SCM
        public int Bus;               // tipo de conexión: 11 = SATA, 17 = NVMe, 7 = USB...
        public int Rpm = 0;
        public string Letters = "";   // letras de unidad
        public bool IsBoot, IsSystem;
        // Salud
        public int Health = 5;        // estado de salud (1 = advertencia, 2 = error)
        public bool PredictFailure;   // el disco avisa que va a fallar
        public bool Smart;            // hay datos SMART reales
        public int Temp = -1;         // °C
        /// <summary>
        /// -1 means unknown; health checks test &gt;= 0 before using it.
        /// </summary>
        public int Used = -1;         // % de vida gastada (0 nuevo - 100 agotado)
        public int Spare = -1;        // % de reserva disponible (NVMe)
        public int SpareThreshold = -1;
        /// <summary>
        /// -1 means unread; Eval requires &gt; 0 before testing bits.
        /// </summary>
        public int CriticalWarning = -1; // bits: 1 reserva baja, 2 temperatura, 4 fiabilidad, 8 solo lectura, 16 respaldo
        public long Hours = -1;       // horas encendido
        public long PowerCycles = -1; // encendidos
        public long Unsafe = -1;      // apagados inesperados
        public long MediaErrors = -1; // errores de integridad de datos (NVMe)
        // ATA clásico
        public long Reallocated = -1;
        public long Pending = -1;
        public long Uncorrectable = -1;
        public double TbWritten = -1; // TB escritos en la vida del disco
        public double TbRead = -1;    // TB leídos
    }

    // Tarjeta gráfica
    internal class GpuInfo {
        public string Name = "";
        /// <summary>
        /// 0 means unknown, not "no video memory".
        /// </summary>
        public long Vram = 0;         // 0 = se desconoce
        public string Driver = "";
    }

    // Ranura de expansión
    internal class SlotInfo {
        public string Name = "";
        public int Usage = 0;
    }

    // Batería: salud y desgaste (solo notebooks)
    internal class BatHist { public DateTime Date; public long Design, Full; }
    internal class BatteryInfo {
        public bool Present;
        /// <summary>
        /// Health is Full / Design; either one ≤ 0 means no data.
        /// </summary>
        public long Design;           // capacidad de fábrica
        public long Full;             // capacidad máxima actual
        public string Maker = "";
        public string Chemistry = "";
        public string Name = "";
        public int Cycles = -1;
        public double RuntimeSec = -1; // estimación de duración con carga completa
        public bool Loaded = false;   // se pudo leer el historial completo del equipo
        public List<BatHist> History = new List<BatHist>();
    }
}
