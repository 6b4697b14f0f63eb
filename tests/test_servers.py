import os, pathlib, socket, struct, time
import pexpect, pytest

ROOT = pathlib.Path(__file__).parents[1]
TABLE = (ROOT / 'IgniteEngine/Networking/XorTable.bin').read_bytes()
USER = int(time.time()) % 10**8 * 10
FAIL = b'\1\0'


def start(folder):
    return pexpect.spawn(f'dotnet {folder}/bin/Debug/net10.0/{folder[4:]}.dll', cwd=ROOT, env={**os.environ, 'TERM': 'xterm'}, encoding='utf-8', timeout=40)


class Link:
    def __init__(self, sock, seed=None):
        self.sock, self.file, self.seed, self.accepting = sock, sock.makefile('rb'), seed, seed is not None

    def xor(self, data, on):
        data = bytearray(data)
        for i in range(len(data) * on * (self.seed is not None)):
            data[i] ^= TABLE[self.seed]
            self.seed = (self.seed + 1) % len(TABLE)
        return bytes(data)

    def send(self, command, body=b''):
        data = self.xor(struct.pack('<H', command) + body, not self.accepting)
        self.sock.sendall(struct.pack('<B' if len(data) < 256 else '<xH', len(data)) + data)

    def recv(self):
        body = self.xor(self.file.read(self.file.read(1)[0] or struct.unpack('<H', self.file.read(2))[0]), self.accepting)
        return struct.unpack('<H', body[:2])[0], body[2:]


def connect(port):
    link = Link(socket.create_connection(('127.0.0.1', port), timeout=40))
    link.seed = struct.unpack('<H', link.recv()[1])[0]
    return link


def pad(text, length=256):
    return text.encode().ljust(length, b'\0')


def ask(link, command, body=b''):
    link.send(command, body)
    return link.recv()


def login(world, user, wait=0):
    body = pad(f'u{user}') + pad('k', 32)
    if wait is not None:
        assert ask(world.link, 0x0C0D, struct.pack('<i', user) + body) == (0x0C0E, body[256:] + b'\1')
    time.sleep(wait or 0)
    client = connect(9210)
    return client, ask(client, 0x0C0F, body)


def console(world, command, output):
    world.send('\r' + command + '\n')
    world.expect(output)
    return world.match


@pytest.fixture(scope='module')
def gamelog():
    server = start('001_GameLogServer')
    server.expect('Listening')
    yield server
    server.terminate(force=True)


@pytest.fixture(scope='module')
def world(gamelog):
    listener = socket.create_server(('127.0.0.1', 9010))
    server = start('002_WorldManagerServer')
    server.link = Link(listener.accept()[0], 498)
    server.link.send(0x0807, b'\xf2\1')
    assert ask(server.link, 0x0801) == (0x0802, b'')
    server.link.send(0x0803, b'\0\0')
    yield server
    server.terminate(force=True)


def test_greets_and_decrypts_long_and_short_messages(gamelog):
    assert 'Launching the server...' in gamelog.before
    link = connect(9311)
    assert link.recv() == (0x0801, b'')
    link.send(0x0C0D, bytes(300))
    link.send(0x080D)
    gamelog.expect('NC_USER_WILLLOGIN_REQ from a TCP.*NC_MISC_GAMETIME_REQ from a TCP')


def test_links_to_game_log_and_login_servers(world, gamelog):
    world.expect('LoginServer accepted the link')
    gamelog.expect('NC_MISC_S2SCONNECTION_REQ from a TCP')


def test_console_commands(world):
    console(world, 'clients', 'Zone Clients: 0')
    console(world, 'performance', r'CPU: \d+% RAM: \d+MB')
    console(world, 'clear', r'\x1b\[2J')


def test_game_time(world):
    command, body = ask(connect(9210), 0x080D)
    assert (command, body[:2]) == (0x080E, bytes(time.localtime()[3:5]))


def test_login_lists_avatars_unless_never_announced(world):
    assert login(world, USER)[1] == (0x0C14, b'\0')
    assert login(world, USER + 1, None)[1] == (0x0C15, FAIL)


def test_avatar_create_and_erase(world):
    avatar = b'\0' + pad(f'n{USER}', 20) + b'!\2\3\4'
    client = login(world, USER)[0]
    assert ask(client, 0x1401, avatar) == (0x1406, avatar)
    assert ask(client, 0x1401, b'\1' + avatar[1:]) == (0x1404, FAIL)
    assert login(world, USER)[1] == (0x0C14, b'\1' + avatar)
    assert ask(client, 0x1407, b'\0') == (0x140C, b'\0')
    assert ask(client, 0x1407, b'\0') == (0x140A, FAIL)


def test_logout_drops_the_client(world):
    client = connect(9210)
    count = int(console(world, 'clients', r'Game Clients: (\d+)').group(1))
    client.send(0x0C18)
    time.sleep(1)
    console(world, 'clients', f'Game Clients: {count - 1}')


def test_unfinished_login_expires_after_30_seconds(world):
    assert login(world, USER + 3, 31)[1] == (0x0C15, FAIL)
