// Stand-in for the ICP DAS DNP-211 gateway, a device: a DNP3 master that serves its outstations' data
// as a Modbus TCP server. This is not the device and has no DNP3 side: it serves the Modbus map that
// DNP-211 Reader reads and writes, on 127.0.0.1 port 502, unit id 1, through modbus-serial's ServerTCP.
//
//   node dnp211.js <values file>
//
// The values file (JSON): "input_registers", register values from address 0 (0-31: one status word per
// outstation in configuration order; from 32: the outstations' input_registers points in order), and
// "discrete_inputs", 0/1 from address 0 (the outstations' discretes_input points in order). A read past
// an array's end is answered with exception 0x02, Illegal Data Address.
// Holding registers and coils (from 0, the outputs) keep what is written; each write is printed.
"use strict";
const fs = require("fs");
const ModbusRTU = require("modbus-serial");

const values = JSON.parse(fs.readFileSync(process.argv[2], "utf8"));
const input_registers = values.input_registers || [];
const discrete_inputs = values.discrete_inputs || [];
const holding_registers = {};
const coils = {};

function mapped(table, addr) {
    if (addr >= table.length)
        throw { modbusErrorCode: 0x02, msg: "Illegal Data Address" };
    return table[addr];
}

const vector = {
    getInputRegister: (addr) => mapped(input_registers, addr),
    getDiscreteInput: (addr) => mapped(discrete_inputs, addr) === 1,
    getHoldingRegister: (addr) => holding_registers[addr] || 0,
    getCoil: (addr) => coils[addr] || false,
    setRegister: (addr, value) => {
        holding_registers[addr] = value;
        console.log("holding " + addr + " = 0x" + value.toString(16).toUpperCase().padStart(4, "0"));
    },
    setCoil: (addr, value) => {
        coils[addr] = value;
        console.log("coil " + addr + " = " + (value ? 1 : 0));
    }
};

const server = new ModbusRTU.ServerTCP(vector, { host: "127.0.0.1", port: 502, unitID: 1 });
server.on("initialized", () => console.log("DNP-211 stand-in listening on 127.0.0.1:502"));
server.on("serverError", (err) => { console.error(err.message); process.exit(1); });
server.on("socketError", (err) => console.error(err.message));
