import pathlib, socket, struct
import pexpect, pytest

ROOT = pathlib.Path(__file__).parents[1]
TABLE = (ROOT / 'IgniteEngine/Networking/XorTable.bin').read_bytes()


def start(folder, name):
    return pexpect.spawn(f'dotnet {folder}/bin/Debug/net10.0/{name}.dll', cwd=ROOT, encoding='utf-8', timeout=40)


class Link:
    def __init__(self, sock, accepting=False):
        self.sock, self.file, self.accepting, self.seed = sock, sock.makefile('rb'), accepting, None

    def xor(self, data):
        data = bytearray(data)
        for i in range(len(data) if self.seed is not None else 0):
            data[i] ^= TABLE[self.seed]
            self.seed = (self.seed + 1) % 499
        return bytes(data)

    def send(self, command, body=b''):
        data = struct.pack('<H', command) + body
        data = data if self.accepting else self.xor(data)
        self.sock.sendall((bytes([len(data)]) if len(data) < 256 else struct.pack('<BH', 0, len(data))) + data)

    def recv(self):
        length = self.file.read(1)[0] or struct.unpack('<H', self.file.read(2))[0]
        body = self.file.read(length)
        body = self.xor(body) if self.accepting else body
        return struct.unpack('<H', body[:2])[0], body[2:]


def connect(port):
    link = Link(socket.create_connection(('127.0.0.1', port), timeout=40))
    command, body = link.recv()
    assert command == 0x0807
    link.seed = struct.unpack('<H', body)[0]
    return link


@pytest.fixture(scope='session')
def gamelog():
    server = start('001_GameLogServer', 'GameLogServer')
    server.expect('Launching the server...')
    server.expect('Listening')
    yield server
    server.terminate(force=True)
